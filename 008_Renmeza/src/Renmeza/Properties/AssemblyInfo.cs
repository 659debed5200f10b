using System.Runtime.CompilerServices;

// TorridonTerminal overrides ControllerAbstract's protected internal members, which it can only
// do while it sees the library's internals. TestMonkey gets no access and overrides them as protected.
[assembly: InternalsVisibleTo("TorridonTerminal")]
[assembly: InternalsVisibleTo("Renmeza.Tests")]
