using System.Runtime.CompilerServices;

// The tests run the command line reading and the road condition workspace through internal classes.
[assembly: InternalsVisibleTo("Tests")]
