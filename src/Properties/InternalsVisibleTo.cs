using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("StepsToReproduce.Tests")]
