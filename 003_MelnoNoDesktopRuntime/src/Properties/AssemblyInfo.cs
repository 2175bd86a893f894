using System.Runtime.CompilerServices;

// The tests reach the internal importers and video writers directly.
[assembly: InternalsVisibleTo("Tests")]
