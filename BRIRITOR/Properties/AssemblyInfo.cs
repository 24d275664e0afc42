using System.Runtime.CompilerServices;

// The tests reach the parts' internal classes (pages and controls a host program creates).
[assembly: InternalsVisibleTo("Security.Tests")]
