// Stands in for the namespaces the game's files import (`using Mivirix;`, `using KA;`, `using RTS;`)
// but from which nothing is used.
namespace Mivirix { }
namespace RTS { }
namespace KA { }
