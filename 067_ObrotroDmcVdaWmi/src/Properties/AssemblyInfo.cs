using System.Runtime.CompilerServices;

// The tests drive the classes' source-to-instance mapping, which is private or internal.
[assembly: InternalsVisibleTo("Tests")]
