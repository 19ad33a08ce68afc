// Stand-in for UnityEngine.Canvas: the UI root; keeps its enabled flag and draws nothing.
namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
