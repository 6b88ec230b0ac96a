using System.Runtime.CompilerServices;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Represents a possible windows edition to be applied to the policy
    /// </summary>
    public class VersionTokenWindowsEdition
    {
        private readonly WindowsEditionType _type;


        /// <summary>
        /// Creates a new token representing a windows edition.
        /// </summary>
        /// <param name="name"></param>
        public VersionTokenWindowsEdition(string name)
        {
            // Only "M" or "S" match, compared exactly. Any other text, including "MS" or "m",
            // gives Both. name must not be null.
            if (name.Equals("M"))
            {
                _type = WindowsEditionType.MultiSession;
            }
            else if (name.Equals("S"))
            {
                _type = WindowsEditionType.SingleSession;
            }
            else 
            {
                _type = WindowsEditionType.Both;
            }
                                  
        }


        /// <summary>
        /// Creates a new token
        /// </summary>
        /// <param name="type">Type of windows supported (SS, MS, BS)</param>
        public VersionTokenWindowsEdition(WindowsEditionType type)
        {
            _type = type;
        }


        /// <summary>
        /// What edition type this product version supports.
        /// </summary>
        public WindowsEditionType Type => _type;

        /// <summary>
        /// What is the token value representing this edition
        /// </summary>
        public string ShortName
        {
            // Returns two letters ("MS", "SS", "BS"), unlike the one-letter names the string
            // constructor accepts.
            get 
            {
                if (_type.Equals(WindowsEditionType.MultiSession))
                    return "MS";
                else if (_type.Equals(WindowsEditionType.SingleSession))
                    return "SS";
                else
                    return "BS";
            }
        }
    }
}
