/*
 * Node content backed by trimmed text, used as both label and key; the DOT width grows 0.12 per
 * character but never drops below 1.5 (20 characters give 2.4).
 */
using System;

namespace ELDEREX.Graph
{
    public class StringNodeContent : LDNodeContent
    {
        private readonly string _text;

        public StringNodeContent(string text)
        {
            _text = text?.Trim() ?? "";
        }

        public override string GetDisplayLabel() => _text;
        public override string GetUniqueKey() => _text;
        public override double GetRequiredWidth() => Math.Max(1.5, _text.Length * 0.12);
        public override double GetRequiredHeight() => 1.0;
    }
}
