/*
 * Declares two contracts: image transformations that map an Rgba32 image to another image and
 * describe themselves in text, and objects that write themselves into XML nodes and read
 * themselves back from them.
 */
using System.Xml;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ELDEREX
{
    public interface IImageTransformation
    {
        Image<Rgba32> Apply(Image<Rgba32> image);
        string ToDescription();
    }

    public interface IXmlInterface
    {
        /// <summary>
        /// The root node is passed by ref, so an implementation may replace the caller's reference.
        /// </summary>
        void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode);
        void ReadXml(XmlNode arg_XmlNode);
    }
}
