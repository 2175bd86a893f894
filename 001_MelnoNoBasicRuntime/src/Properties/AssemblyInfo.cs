using System.Runtime.CompilerServices;

// The tests pick rays through the internal collision and loader classes.
[assembly: InternalsVisibleTo("Tests")]
