// The claiming classes are internal; the part's tests build their requests and read their answers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("quariria.Tests")]
