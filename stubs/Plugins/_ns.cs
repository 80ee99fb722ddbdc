// Placeholders for namespaces the game's files import (`using Mivirix;`, `using KA;`, `using RTS;`)
// but from which nothing is used; each needs one type to exist.
namespace Mivirix { class __a{} }
namespace RTS { class __a{} }
namespace KA { class __a{} }
