namespace ELDEREX.Graph 
{
    using Grasshopper.Documentation;
    using Rhino.Collections;
    /// <summary>
    /// Abstract base class for any user-defined content (Car, Notes, Book, ecc).
    /// </summary>
    public abstract class LDNodeContent
    {
        /// <summary>
        /// Returns a string displayed at the left top cornerof the node 
        /// </summary>
        /// <returns></returns>
        public abstract string GetDisplayLabel();
     

        /// <summary>
        /// Returns a unique key string to detect duplicate content.
        /// </summary>
        /// <returns></returns>
        public abstract string GetUniqueKey();
        /// <summary>
        /// Return required width related to its content
        /// </summary>
        /// <returns></returns>
        public abstract double GetRequiredWidth();
        /// <summary>
        /// Return required heoght related to its content
        /// </summary>
        /// <returns></returns>
        public abstract double GetRequiredHeight();
    }
}
