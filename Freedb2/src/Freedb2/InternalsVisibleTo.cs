using System.Runtime.CompilerServices;

// The tests and the example hand CDDrive a table of contents the way the drive fills it.
[assembly: InternalsVisibleTo("FreeTunes4.Tests")]
[assembly: InternalsVisibleTo("Freedb2Example")]
