using System.Web;

namespace AnonymousAudience
{
    /// <summary>
    /// This class stores string constants.
    /// </summary>
    class Strings
    {
        /// <summary>
        /// A string to show the WebPart to anonymous users only.
        /// </summary>
        public const string Anonymous = "Anonymous";
    }
}
