// Stands in for the Gamelogic Extensions library: the game imports its namespace and uses none of
// its members; its base behaviour keeps the namespace present.
using UnityEngine;

namespace Gamelogic.Extensions
{
	public class GLMonoBehaviour : MonoBehaviour
	{
	}
}
