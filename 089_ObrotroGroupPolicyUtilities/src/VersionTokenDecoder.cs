using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Obrotro.Diagnostics.Tracing;
using Obrotro.GroupPolicy.Utilities.Properties;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Decodes an "applies to" metadata string into a VersionToken and exposes its products,
    /// versions, editions and scopes as bindable objects. Each version and scope reads and writes
    /// its own bit in SupportedVersions through a mask handed out in creation order. The order of
    /// the static tables below therefore fixes which bit means what.
    /// </summary>
    public sealed class VersionTokenDecoder : INotifyPropertyChanged
    {
        private VersionToken _supportedVersions;


        /// <summary>
        /// Creates a new token decoder object.
        /// </summary>
        public VersionTokenDecoder()
        {
            // Set before Initialize, which builds the collections but leaves this field alone.
            _supportedVersions = new VersionToken();
            Initialize();
            // EnableAll must come after Initialize, because Initialize replaces VisibleVersions
            // with a new token.
            VisibleVersions.EnableAll();
        }


        /// <summary>
        /// Creates a new token decoder object and populate it with the given token value
        /// </summary>
        /// <param name="supportedVersions"></param>
        public VersionTokenDecoder(VersionToken supportedVersions)
        {
            // Initialize only builds the collections and hands out masks, so assigning the token
            // after it is enough.
            Initialize();
            _supportedVersions = supportedVersions;
            VisibleVersions.EnableAll();
        }


        /// <summary>
        /// Creates a new token decoder object with the given supported and visible versions.
        /// </summary>
        /// <param name="supportedVersions"></param>
        /// <param name="visibleVersions"></param>
        public VersionTokenDecoder(VersionToken supportedVersions, VersionToken visibleVersions)
        {
            Initialize();
            _supportedVersions = supportedVersions;
            // Assigned after Initialize, which would otherwise replace it with a fresh token.
            VisibleVersions = visibleVersions;
        }


        /// <summary>
        /// Products that are supported in the given edition
        /// </summary>
        public Collection<VersionTokenProduct> Products { get; private set; }


        /// <summary>
        /// Scopes of objects which have the versioning constraints
        /// </summary>
        public Collection<VersionTokenScope> Scopes { get; private set; }


        /// <summary>
        /// Special qualifiers which journey to ride on the back of the version string to provide more detail
        /// about what the object is supported on
        /// </summary>
        public Collection<VersionTokenWindowsEdition> WindowsEditions { get; private set; }


        /// <summary>
        /// Parses metadata into a fresh decoder and returns its supported-versions token. A null
        /// string skips parsing entirely, so the all-scopes default below is not applied.
        /// </summary>
        public static VersionToken CreateFromString(string metadata)
        {
            var token = new VersionTokenDecoder();

            if (metadata != null)
            {
                token.InitializeFromString(metadata);
            }
            else
            {
                token.Initialize();
            }
            return (token.SupportedVersions);
        }


        /// <summary>
        /// Counts product-version entries, so a version of 7.0 or later counts once per Windows
        /// edition.
        /// </summary>
        public int CountOfVisibleVersions()
        {
            return Products.SelectMany(p => p.ProductVersions).Count(version => version.IsVisible);
        }


        /// <summary>
        /// Give the token that the editor sees as enabled.
        /// </summary>
        public VersionToken SupportedVersions
        {
            get => _supportedVersions;
            set
            {
                // Raise the change only when a different token is assigned.
                if (_supportedVersions == value) return;
                _supportedVersions = value;
                OnPropertyChanged(nameof(SupportedVersions));
            }
        }


        /// <summary>
        /// Product versions which are visible in the editor.
        /// 
        /// Note: Must be public so the UI can bind to it.
        /// </summary>
        public VersionToken VisibleVersions { get; private set; }


        /// <summary>
        /// Represent the given version token in a friendly format.
        /// </summary>
        public static string AppliesToStringFromToken(VersionToken token)
        {
            string retval;
            var token_string = new System.Text.StringBuilder();
            // This constructor makes every version visible, so the summary covers the whole token.
            var decoder = new VersionTokenDecoder(token);
            string list_item_separator = Resources.ResourceManager.GetString("ListItemSeparator", Resources.Culture);
            string list_header_separator = Resources.ResourceManager.GetString("ListHeaderSeparator", Resources.Culture);
            string product_separator = Resources.ResourceManager.GetString("ProductSeparator", Resources.Culture);
            bool first_time = true;

            // Builds "Name<header separator>v1<item separator>v2" for each product and joins the
            // products with the product separator. All three separators come from resources.
            foreach (var product in decoder.Products)
            {
                var selected = product.ProductVersions.Where(x => x.IsSelected)
                                                      .Select(x => x.DisplayVersion)
                                                      .ToArray();

                //  we need to show products _if_ any versions are selected, but skip products with 
                //  no enabled items.
                if (!selected.Any())
                {
                    continue;
                }
                if (first_time)
                {
                    first_time = false;
                }
                else
                {
                    token_string.Append(product_separator);
                }

                token_string.Append(product.DisplayName + list_header_separator + string.Join(list_item_separator, selected));
            }
            retval = token_string.ToString();
            Log.Tracer.TraceExit(new TC(), retval);
            return retval;
        }
        /// <summary>
        /// Summarises the token produced by VersionToken's &amp; operator on the two tokens.
        /// </summary>
        public static string AppliesToStringFromTokens(VersionToken token1, VersionToken token2)
        {
            return AppliesToStringFromToken(token1 & token2);
        }


        /// <summary>
        /// For unit testing, provide the decoder in string form from the token it encodes.  This is an excellent
        /// way to see what metadata is being used in punctiliar policy functional tests.
        /// </summary>
        public static string CreateCanonicalString(string metadata)
        {
            return CreateCanonicalString(CreateFromString(metadata)) + Environment.NewLine + "(from '" + metadata + "')";
        }


        /// <summary>
        /// A product reads "Name, all versions" when every visible version is selected. Otherwise
        /// it gets a header line plus one "  V:7.20 , W:MS" line per selected version. A product
        /// with nothing selected prints nothing. A blank line and the scope summary follow.
        /// </summary>
        public static string CreateCanonicalString(VersionToken token)
        {
            string retval;
            var sb = new System.Text.StringBuilder();
            var decoder = new VersionTokenDecoder(token);

            foreach (var product in decoder.Products)
            {
                // "== true" separates all selected from null (some) and false (none).
                if (product.IsSelected == true)
                {
                    sb.AppendLine(product.DisplayName + ", all versions");
                }
                else
                {
                    bool header_line_drawn = false;

                    foreach (var version in product.ProductVersions.Where(x => x.IsSelected == true))
                    {
                        if (!header_line_drawn)
                        {
                            sb.AppendLine(product.DisplayName);
                        }
                        header_line_drawn = true;

                        sb.AppendLine("  V:" + version.Version + " , W:" + version.WindowsEdition.ShortName);
                    }
                }
            }
            sb.AppendLine();
            if (decoder.Scopes.All(x => x.IsSelected))
            {
                sb.AppendLine("All scopes");
            }
            else
            {
                if (decoder.Scopes.Any(x => x.IsSelected))
                {
                    sb.AppendLine("Supported Scopes:");
                    foreach (var scope in decoder.Scopes.Where(x => x.IsSelected))
                    {
                        sb.AppendLine("  " + scope.DisplayName);
                    }
                }
                else
                {
                    sb.AppendLine("No scopes defined!");
                }
            }
            retval = sb.ToString();
            Log.Tracer.TraceExit(new TC(), retval);
            return retval;
        }


        /// <summary>
        /// Per-decoder counters, pre-incremented from 0, so the first version and the first scope
        /// each get mask 1.
        /// </summary>
        internal int NextVersionMask { get; set; }

        internal int NextScopeMask { get; set; }

        /// <summary>
        /// Shared by all decoders. A G= name keeps one access index for the life of the process and
        /// is matched case-insensitively.
        /// </summary>
        internal static ConcurrentDictionary<string, int> AccessMasks = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Create the product, scope and Windows edition entries from the available versions, scopes and editions.
        /// </summary>
        private void Initialize()
        {
            // Rebuilding here resets VisibleVersions, so callers set visibility after this call.
            VisibleVersions = new VersionToken();
            Products = new Collection<VersionTokenProduct>();
            Scopes = new Collection<VersionTokenScope>();
            WindowsEditions = new Collection<VersionTokenWindowsEdition>();

            foreach (var edition in AvailableWindowsEditions)
            {
                WindowsEditions.Add(edition);
            }

            // Each product version takes the next version mask as it is built. Every decoder must
            // build products, versions and editions in the same order, or tokens decoded by one
            // decoder mean something else in another.
            foreach (var pair in AvailableVersions)
            {
                Products.Add(new VersionTokenProduct(this, pair.Key, pair.Value, WindowsEditions));
            }

            foreach (var scope in AvailableScopes)
            {
                Scopes.Add(new VersionTokenScope(this, scope));
            }
        }


        /// <summary>
        /// XD versions are CvadReleases reversed, oldest first, which puts the newest last. A
        /// release added at the front of CvadReleases therefore leaves the masks of older XD
        /// versions unchanged.
        /// </summary>
        private static readonly Dictionary<string, List<Version>> AvailableVersions = new Dictionary<string, List<Version>>()
        {
            { "XA", new List<Version>
                    {
                        new Version("6.0"),
                        new Version("6.5")
                    }
            },
            { "XD", ReleaseInfo.CvadReleases.Reverse()
                            .Select(r => new Version(r.InternalVersion))
                            .ToList()
            },
        };


        /// <summary>
        /// The order fixes scope masks: XA 1, XD 2, AD 3, ConfigSlot 4.
        /// </summary>
        private static readonly IEnumerable<string> AvailableScopes = new List<string>
        {
            "XA",
            "XD",
            "AD",
            "ConfigSlot"
        };


        /// <summary>
        /// Versions 7.0 and later get one entry per edition in this order, MultiSession first.
        /// </summary>
        private static readonly IEnumerable<VersionTokenWindowsEdition> AvailableWindowsEditions = new List<VersionTokenWindowsEdition>
        {
            new VersionTokenWindowsEdition(WindowsEditionType.MultiSession),
            new VersionTokenWindowsEdition(WindowsEditionType.SingleSession),
        };


        /// <summary>
        /// Core operation: turn a token from the GPO console into a list of what versions of product(s) are
        /// supported.
        /// </summary>
        private void InitializeFromString(string metadata)
        {
            Log.Tracer.TraceEntry(new TC(), metadata);
            bool scope_supplied = false;
            // Tokens are ';'-separated, and empty entries from ";;" or a trailing ';' are dropped.
            // Each token needs at least two characters, or Substring throws.
            var sub_tokens = metadata.Split(new[] { ';' },
                                            StringSplitOptions.RemoveEmptyEntries);

            foreach (var token in sub_tokens)
            {
                var sub = token.Substring(2).Split(',');

                // The prefix is matched case-sensitively. Any other prefix, such as "p=", is
                // ignored.
                switch (token.Substring(0, 2))
                {
                    // Format:  P=XD,4.0,*,*
                    case "P=":
                        // The fields are product, minimum version, maximum version and edition.
                        // Empty or "*" version fields impose no limit; for example "P=XD,4.0"
                        // selects every XD version from 4.0 up.
                        if ((sub.Length < 1) || (sub.Length > 4))
                        {
                            Log.Tracer.TraceError(new TC(), $"{sub.Length}");
                            throw new ArgumentException("unable to parse '" + token + "'", nameof(metadata));
                        }
                        // Only a lone "*" (P=*) selects every version. Otherwise the product field
                        // is compared literally with ShortName.
                        bool wild_card = sub.Length == 1 && sub[0] == "*";
                        foreach (var product in Products)
                        {
                            foreach (var product_version in product.ProductVersions)
                            {
                                // NOTE: if it is supported, it is supported.  Some policies have multiple
                                // settings, and are supported at different levels.  This means that the entire
                                // entry is TRUE for the AppliesTo token (interpreted as an OR)
                                product_version.IsSelected |= ProductMatches(product, sub, wild_card) 
                                                           && ProductMinimumVersionMatches(product_version, sub, wild_card)
                                                           && ProductMaximumVersionMatches(product_version, sub, wild_card)
                                                           && WindowsEditionMatches(product_version.WindowsEdition, sub, wild_card);
                            }
                        }
                        break;

                    // Format: S=XD
                    case "S=":
                        if (sub.Length != 1)
                        {
                            Log.Tracer.TraceError(new TC(), $"{sub.Length}");
                            throw new ArgumentException("unable to parse '" + token + "'", nameof(metadata));
                        }
                        // Any S= token switches off the default of selecting every scope.
                        scope_supplied = true;

                        foreach (var scope in Scopes)
                        {
                            // |= lets several S= tokens add up, so "S=XD;S=AD" selects both.
                            scope.IsSelected |= ScopeMatches(scope, sub);
                        }
                        break;

                    // Format: G=Name,r
                    case "G=":
                        // "G=Name" grants read and write, while "G=Name,r" grants read only ("r"
                        // in any case).
                        if (sub.Length > 2)
                        {
                            Log.Tracer.TraceError(new TC(), $"{sub.Length}");
                            throw new ArgumentException("unable to parse '" + token + "'", nameof(metadata));
                        }
                        SetAccessMasks(sub);
                        break;

                    // Unknown.
                    default:
                        break;
                }
            }

            if (scope_supplied)
            {
                Log.Tracer.TraceExit(new TC(), "scope selected");
                return;
            }

            // No S= token was seen, so every scope is selected.
            foreach (var scope in Scopes)
            {
                scope.IsSelected = true;
            }
            Log.Tracer.TraceExit(new TC(), "Exit");
        }


        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Must be public so that the UI can digest the metadata token.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// if @sub[0] is X, the matching product's short name given must also be X.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="sub"></param>
        /// <returns></returns>
        private static bool ProductMatches(VersionTokenProduct product, string[] sub, bool wildCard)
        {
            return wildCard || product.ShortName == sub[0];
        }


        /// <summary>
        /// If @sub[1] is 4.0, the given product version must be 4.0 or newer.
        /// </summary>
        /// <param name="productVersion"></param>
        /// <param name="sub"></param>
        /// <returns></returns>
        private static bool ProductMinimumVersionMatches(VersionTokenProductVersion productVersion,
                                                         string[] sub,
                                                         bool wildCard)
        {
            // Bounds are inclusive and parsed by System.Version, which needs at least major.minor:
            // "4.0" works, but "4" throws ArgumentException.
            return (wildCard || (sub.Length < 2) || String.IsNullOrEmpty(sub[1]) || (sub[1] == "*") || productVersion.Version >= new Version(sub[1]));
        }

        private static bool ProductMaximumVersionMatches(VersionTokenProductVersion productVersion,
                                                            string[] sub,
                                                            bool wildCard)
        {
            return (wildCard || (sub.Length < 3) || String.IsNullOrEmpty(sub[2]) || (sub[2] == "*") || productVersion.Version <= new Version(sub[2]));
        }

        private static bool WindowsEditionMatches(VersionTokenWindowsEdition windowsEdition, string[] sub, bool wildcard)
        {
            // A missing edition field or "*" matches every edition.
            return (wildcard || (sub.Length < 4) || (sub[3] == "*") || windowsEdition.Type == new VersionTokenWindowsEdition(sub[3]).Type);
        }


        private static bool ScopeMatches(VersionTokenScope scope, string[] sub)
        {
            return scope.ShortName == sub[0];
        }

        private void SetAccessMasks(string[] sub)
        {
            // A name seen for the first time takes the next index from NextAccessMask, starting at
            // 0.
            if (!AccessMasks.TryGetValue(sub[0], out var requestedSubstate))
            {
                requestedSubstate = NextAccessMask++;
                AccessMasks.GetOrAdd(sub[0], requestedSubstate);
            }

            SupportedVersions.ReadAccessStorage[requestedSubstate] = true;
            // Write access is withheld only when there are exactly two fields and the second is
            // "r".
            SupportedVersions.WriteAccessStorage[requestedSubstate] = sub.Length != 2 || StringComparer.OrdinalIgnoreCase.Compare(sub[1], "r") != 0;
        }

        /// <summary>
        /// Static, so access indexes keep growing across all decoders in the process.
        /// </summary>
        internal static int NextAccessMask;
    }
}
