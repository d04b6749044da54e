// The CY AI namespaces that ShipAIBase.cs imports. Every CY type the area uses is global, so they
// hold nothing.
namespace CY.AI { }
namespace CY.Utility { }
