/*
 * Describes product releases by internal version, external version, code name and burn-in date
 * string, and keeps a static table of known releases ordered newest first. CurrentRelease reads
 * the head of that table. The token decoder reverses the table to build the XD product's version
 * list oldest first, so the order here shapes both. Every instance is read-only once constructed.
 */
namespace Obrotro.GroupPolicy.Utilities
{
    public class ReleaseInfo
    {
        /// <summary>
        /// Stores the four strings without checking them. The decoder parses InternalVersion with
        /// System.Version, so it must be a valid version string such as "7.33". DisplayVersion
        /// later rebuilds "Major.Minor" from that Version and searches for a matching
        /// InternalVersion with First. For example, "7.9" round-trips to Version 7.9 and back to
        /// "7.9". A three-part value would not round-trip, so no entry would match and First would
        /// throw.
        /// </summary>
        public ReleaseInfo(string internalVersion,
                              string externalVersion, 
                              string codeName,
                              string burnInDate)
        {
            InternalVersion = internalVersion;
            ExternalVersion = externalVersion;
            CodeName = codeName;
            BurnInDate = burnInDate;
        }


        /// <summary>
        /// The internal version number of the CVAD release.
        /// </summary>
        public string InternalVersion { get; }


        /// <summary>
        /// The external version of the CVAD release.
        /// </summary>
        public string ExternalVersion { get; }


        /// <summary>
        /// The code name of CVAD release.
        /// </summary>
        public string CodeName { get; }


        /// <summary>
        /// The older entries in CvadReleases pass an empty string here, so code that reads this
        /// value must allow for empty.
        /// </summary>
        public string BurnInDate { get; }


        /// <summary>
        /// This depends on CvadReleases staying newest first. Inserting a newer entry at index 0
        /// changes the current release, and it also adds a new XD version to the decoder.
        /// </summary>
        public static ReleaseInfo CurrentRelease => CvadReleases[0];
        
        
        /// <summary>
        /// The releases we support, newest first.
        /// </summary>
        public static readonly ReleaseInfo[] CvadReleases =
        {
            new ReleaseInfo("7.33", "2203", "Zodiac", "2022.0518"),
            new ReleaseInfo("7.32", "2112", "Ymir", "2021.1115"),
            new ReleaseInfo("7.31", "2109", "Xenia", "2021.0815"),
            new ReleaseInfo("7.30", "2106", "Weywot", "2021.0515"),
            new ReleaseInfo("7.29", "2103", "Vega", "2021.0215"),
            new ReleaseInfo("7.28", "2012", "Umbriel", "2020.1115"),
            new ReleaseInfo("7.27", "2009", "Titan", "2020.0815"),
            new ReleaseInfo("7.26", "2006", "Styx", "2020.0515"),
            new ReleaseInfo("7.25", "2003", "Rosalind", "2020.0215"),
            new ReleaseInfo("7.24", "1912", "Quasar", "2019.1115"),
            new ReleaseInfo("7.23", "1909", "Phobos", "2019.0815"),
            new ReleaseInfo("7.22", "1906", "Oberon", "2019.0515"),
            new ReleaseInfo("7.21", "1903", "Nix", "2019.0221"),
            new ReleaseInfo("7.20", "1811", "Miranda", "2018.1114"),
            new ReleaseInfo("7.19", "1808", "Larissa", "2018.0815"),
            new ReleaseInfo("7.18", "7.18", "Kale", "2018.0518"),
            new ReleaseInfo("7.17", "7.17", "Janus", "2018.0209"),
            new ReleaseInfo("7.16", "7.16", "Io", "2017.1115"),
            new ReleaseInfo("7.15", "7.15", "Hyperion", "2017.0801"),
            new ReleaseInfo("7.14", "7.14", "Ganymede", "2017.0517"),
            new ReleaseInfo("7.13", "7.13", "Firebird", "2017.0215"),
            new ReleaseInfo("7.12", "7.12", "Elektra", "2016.1117"),
            new ReleaseInfo("7.11", "7.11", "Daredevil", "2016.0908"),
            new ReleaseInfo("7.9", "7.9", "Coldfire", "2016.0518"),
            new ReleaseInfo("7.8", "7.8", "Blade", "2016.0217"),
            new ReleaseInfo("7.7", "7.7", "Aquaman", "2015.1118"),
            new ReleaseInfo("7.6", "7.6", "Arthur", "2014.0815"),
            new ReleaseInfo("7.5", "7.5", "Merlin", "2014.0319"),
            new ReleaseInfo("7.1", "7.1", "Bruin", "2013.0522"),
            new ReleaseInfo("7.0", "7.0", "Excalibur", "2013.0522"),
            new ReleaseInfo("5.6", "5.6", "Ibiza", ""),
            new ReleaseInfo("5.2", "5.5", "Alsace", ""),
            new ReleaseInfo("5.1", "5.1", "Cork", ""),
            new ReleaseInfo("5.0", "5.0", "Rhone", ""),
            new ReleaseInfo("4.0", "4.0", "Bordeaux", ""),
            new ReleaseInfo("3.1", "3.1", "Rioja", ""),
            new ReleaseInfo("3.0", "3.0", "Sonoma", ""),
            new ReleaseInfo("2.1", "2.1", "Galicia", ""),
            new ReleaseInfo("2.0", "2.0", "Barossa", ""),
        };
    }
}
