using UnityEngine;

namespace Core
{
	/// <summary>
	/// Sits on a renderer and puts back at run time what its asset bundle does not carry over: shaders
	/// (found again by name), mesh colliders, lightmap settings and vertex colors.
	/// </summary>
	public class RendererInfoStorage : MonoBehaviour
	{
		/// <summary>
		/// Points each material of the renderer at the shader of that name that the player has.
		/// </summary>
		public void SetupShaders()
		{
			Renderer r = GetComponent<Renderer>();
			if (r == null)
			{
				return;
			}
			foreach (Material m in r.sharedMaterials)
			{
				if (m != null && m.shader != null)
				{
					m.shader = Shader.Find(m.shader.name);
				}
			}
		}

		/// <summary>
		/// The engine stand-in has no MeshCollider, so there is no collider to build.
		/// </summary>
		public void SetupMeshColliders()
		{
		}

		/// <summary>
		/// The engine stand-in has no renderer lightmap index or offset, so there is none to set.
		/// </summary>
		public void SetupLightmapInfo()
		{
		}

		/// <summary>
		/// The engine stand-in has no vertex colors or extra vertex streams, so there are none to set.
		/// </summary>
		public void SetupVertexColors()
		{
		}
	}
}
