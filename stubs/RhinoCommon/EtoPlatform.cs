// Stand-in for the Eto.Forms platform that the host supplies (Rhino.UI): no window opens here; a file dialog
// answers at once with DialogPath, the path given to the host program (null: the dialog is cancelled).
using System;
using System.Collections.Generic;
using Eto.Forms;

namespace Rhino.UI
{
    public class EtoPlatform : Eto.Platform
    {
        public static string DialogPath { get; set; }
        public override string ID => "Host";

        public EtoPlatform()
        {
            Add<OpenFileDialog.IHandler>(() => new FileDialogHandler());
            Add<SaveFileDialog.IHandler>(() => new FileDialogHandler());
        }

        // The host makes its platform once, at its start.
        public static void Start() { if (Instance == null) Initialize(new EtoPlatform()); }

        class FileDialogHandler : OpenFileDialog.IHandler, SaveFileDialog.IHandler
        {
            public string ID { get; set; }
            public IntPtr NativeHandle => IntPtr.Zero;
            public Eto.Widget Widget { get; set; }
            public void Initialize() { }
            public void HandleEvent(string id, bool defaultEvent) { }
            public void UnhandleEvent(string id) { }
            public string Title { get; set; }
            public string FileName { get; set; }
            public Uri Directory { get; set; }
            public bool CheckFileExists { get; set; }
            public int CurrentFilterIndex { get; set; }
            public void ClearFilters() { }
            public void InsertFilter(int index, FileFilter filter) { }
            public void RemoveFilter(int index) { }
            public bool MultiSelect { get; set; }
            public IEnumerable<string> Filenames => new[] { FileName };

            public DialogResult ShowDialog(Window parent)
            {
                if (DialogPath == null) return DialogResult.Cancel;
                FileName = DialogPath;
                return DialogResult.Ok;
            }
        }
    }
}
