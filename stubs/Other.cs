// Stand-in for Unity's NavMesh components, Cinemachine, SceneManagement and the game's render add-ons (not Unity's code): nothing is baked or rendered.
using UnityEngine;

namespace UnityEngine
{
    public class AsyncOperation
    {
    }
}

namespace UnityEngine.AI
{
    public class NavMeshData : Object
    {
    }

    public class NavMeshSurface : Behaviour
    {
        public Vector3 center;
        public Vector3 size;
        public NavMeshData navMeshData;

        // Nothing is baked: building only gives the surface its (empty) data.
        public void BuildNavMesh() => navMeshData = new NavMeshData();

        public AsyncOperation UpdateNavMesh(NavMeshData data) => new AsyncOperation();
    }
}

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

// The 3D outline effect on interactable objects; Interactable switches its enabled.
public class Outline : MonoBehaviour
{
}

public class SceneRenderPipeline : MonoBehaviour
{
}
