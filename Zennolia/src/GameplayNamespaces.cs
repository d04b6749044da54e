// Namespaces the game's files import that hold nothing they use.
namespace CustomBase { }
namespace Valrinix.Stores.Entity { }
namespace Stores { }
namespace CYE.LOD { }
namespace ObjectPool { }
namespace VectorExtensions { }
