/*
 * Keeps this object as a reflected copy of an origin transform, nested under a mirror whose
 * negative scale axes choose the planes to reflect across. It also runs in edit mode: on enable
 * and on every update it creates any missing mirror or origin object, puts the origin and this
 * object under the mirror, and writes the origin's reflected pose onto this transform.
 */
using UnityEngine;
using Core;

[ExecuteInEditMode]
public class LocalMirror : MonoBehaviour 
{
	[SerializeField] Transform m_Mirror = null;

	[SerializeField] Transform m_Origin;

	#region Private Functions

	void OnEnable()
	{
		Update();
	}

	void Update()
	{
		SetupMirror();

		OrganizeHeirarchy();

		ReflectInMirror();
	}

	void SetupMirror()
	{
		if(m_Mirror == null)
		{
			m_Mirror = new GameObject(gameObject.name + "_Mirror").transform;
			m_Mirror.SetParent(transform.parent);
		}

		if(m_Origin == null)
		{
			m_Origin = new GameObject(gameObject.name + "_Origin").transform;
			m_Origin.position = transform.position;
			m_Origin.rotation = transform.rotation;
		}
	}

	/// <summary>
	/// The mirror transform should take on the scale of the parent
	/// </summary>
	void OrganizeHeirarchy()
	{
		m_Mirror.localPosition = Vector3.zero;
		m_Mirror.localRotation = Quaternion.identity;

		if(m_Mirror.parent != null)
		{
			// Only the sign of each parent scale axis is kept, so a parent scaled (−2, 3, 1) gives
			// a mirror scale of (−1, 1, 1) and a reflection in x.
			m_Mirror.localScale = new Vector3(Mathf.Sign(m_Mirror.parent.localScale.x), Mathf.Sign(m_Mirror.parent.localScale.y), Mathf.Sign(m_Mirror.parent.localScale.z));
		}

		m_Origin.SetParent(m_Mirror);
		transform.SetParent(m_Mirror);
	}

	/// <summary>
	/// Each negative axis adds a reflection across the plane through the mirror's position normal
	/// to that axis, applied in x, y, z order.
	/// </summary>
	void ReflectInMirror()
	{
		SimpleTransform reflect = new SimpleTransform(m_Origin);

		if(m_Mirror.transform.localScale.x < 0)
		{
			reflect = SimpleTransform.FudgedReflect3D(reflect, m_Mirror.position, m_Mirror.right);
		}

		if(m_Mirror.transform.localScale.y < 0)
		{
			reflect = SimpleTransform.FudgedReflect3D(reflect, m_Mirror.position, m_Mirror.up);
		}

		if(m_Mirror.transform.localScale.z < 0)
		{
			reflect = SimpleTransform.FudgedReflect3D(reflect, m_Mirror.position, m_Mirror.forward);
		}

		reflect.SetTransform(transform);
	}

	#endregion
}
