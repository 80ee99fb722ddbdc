// Stands in for the namespaces the game's files import (`using Mivirix;`, `using KA;`, `using RTS;`)
// but from which nothing is used; a namespace from another assembly needs one type to be seen.
namespace Mivirix { class NamespacePlaceholder { } }
namespace RTS { class NamespacePlaceholder { } }
namespace KA { class NamespacePlaceholder { } }
