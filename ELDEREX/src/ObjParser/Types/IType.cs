/*
 * Declares an internal contract for parser types that fill themselves from an array of strings.
 */
namespace ObjParser.Types
{
    internal interface IType
    {
        void LoadFromStringArray(string[] data);
    }
}
