using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("JALRINIX.DataService.Tests")]
