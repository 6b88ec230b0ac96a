using System.Runtime.CompilerServices;

// The update agent (065) shares this part's namespace and uses its internal client, logger and models.
[assembly: InternalsVisibleTo("065_ObrotroUpdateServicesUpdateAgent")]
[assembly: InternalsVisibleTo("Tests")]
