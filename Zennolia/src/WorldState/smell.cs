/// <summary>
/// The rules namespace the world-state keys import; none of its types is used in this build.
/// </summary>
namespace smell
{
}
