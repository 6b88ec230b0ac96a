using System.Runtime.CompilerServices;

// The tests drive the form's model, which is internal.
[assembly: InternalsVisibleTo("Tests")]
