using UnityEngine;

/// <summary>
/// Update also runs in the editor, so the walls are built and laid out while editing.
/// </summary>
[ExecuteInEditMode]
public class ScreenBoundingBox : MonoBehaviour
{
    [SerializeField]
    float m_Width;

    [SerializeField]
    Material m_ScreenBoundaryMaterial;
    
    [HideInInspector]
    [SerializeField]
    Transform m_BoundaryParent;

    [HideInInspector]
    [SerializeField]
    Transform m_UpperScreenBoundary;

    [SerializeField]
    [HideInInspector]
    Transform m_LowerScreenBoundary;

    [SerializeField]
    [HideInInspector]
    Transform m_LeftScreenBoundary;

    [HideInInspector]
    [SerializeField]
    Transform m_RightScreenBoundary;

    [SerializeField]
    float m_ScreenBoundaryThickness = 1f;


    public float GetWidth()
    {
        return m_Width * transform.lossyScale.x;
    }

    public float GetHeight()
    {
        // Height is fixed at 16:9 of the width: a width of 16 gives 9 before lossyScale.y is
        // applied.
        return ((m_Width * 9f) / 16f) * transform.lossyScale.y;
    }

    public Bounds CalculateBounds()
    {
        // The bounds are centred on this transform, have zero depth, and ignore rotation.
        return new Bounds(transform.position, new Vector3(GetWidth(), GetHeight(), 0f));
    }

    // Use this for initialization
    void Start ()
    {
        // Builds the walls before the first frame instead of waiting for Update.
        Update();
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Create the child objects that represent the screen boundaries on first run

        if (m_BoundaryParent == null)
            m_BoundaryParent = new GameObject().transform;

        if (m_UpperScreenBoundary == null)
            m_UpperScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;

        if(m_LowerScreenBoundary == null)
            m_LowerScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
            
        if(m_LeftScreenBoundary == null)
            m_LeftScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;

        if(m_RightScreenBoundary == null)
            m_RightScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;

        
        // Make sure the child object have appropriate names, and parents

        m_BoundaryParent.gameObject.name = gameObject.name + "_BoundingBox";
        m_UpperScreenBoundary.gameObject.name = gameObject.name + "_UpperScreenBoundary";
        m_LowerScreenBoundary.gameObject.name = gameObject.name + "_LowerScreenBoundary";
        m_LeftScreenBoundary.gameObject.name = gameObject.name + "_LeftScreenBoundary";
        m_RightScreenBoundary.gameObject.name = gameObject.name + "_RightScreenBoundary";


        m_BoundaryParent.SetParent(this.transform);
        m_UpperScreenBoundary.SetParent(m_BoundaryParent);
        m_LowerScreenBoundary.SetParent(m_BoundaryParent);
        m_LeftScreenBoundary.SetParent(m_BoundaryParent);
        m_RightScreenBoundary.SetParent(m_BoundaryParent);


        // Clear the rotation on each child

        m_BoundaryParent.localRotation = Quaternion.identity;
        m_UpperScreenBoundary.localRotation = Quaternion.identity;
        m_LowerScreenBoundary.localRotation = Quaternion.identity;
        m_LeftScreenBoundary.localRotation = Quaternion.identity;
        m_RightScreenBoundary.localRotation = Quaternion.identity;

        //Update the screen boundary material
        if(Application.isPlaying)
        {
            // In play mode, .material gives each renderer its own copy. In edit mode,
            // sharedMaterial is set so that no material instances are created in the scene.
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
        }
        else
        {
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
        }


        // Clamp the screen boundary width if the user selects a value that is either too small,
        // or if they type (or select) a negative value
        m_Width = Mathf.Max(0, m_Width);
        // Keeps walls at least 0.25 thick, so a zero or negative entry still produces a visible
        // border.
        m_ScreenBoundaryThickness = Mathf.Max(0.25f, m_ScreenBoundaryThickness);



        // Place the child boundary box parent at the same position as this parent, then 
        // apply the inverse of our local scale so that the size of our box is no longer affected
        // by scaling

        m_BoundaryParent.localScale = new Vector3(1f/transform.lossyScale.x, 1f/transform.lossyScale.y, 1f/transform.lossyScale.z);
        m_BoundaryParent.localPosition = Vector3.zero;


        // Calculate our screen boundary walls local scale so that they have the correct height and width values

        m_UpperScreenBoundary.localScale = new Vector3(GetWidth() + m_ScreenBoundaryThickness*2, m_ScreenBoundaryThickness, 1);
        m_LowerScreenBoundary.localScale = new Vector3(GetWidth() + m_ScreenBoundaryThickness * 2, m_ScreenBoundaryThickness, 1);

        m_LeftScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2, 1);
        m_RightScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2, 1);
        

        // Now that our screen boundary objects are the correct scale, we can translate them
        // above, below, left, and right of our parent

        m_UpperScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / 2 + m_ScreenBoundaryThickness*0.5f);
        m_LowerScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / -2 - m_ScreenBoundaryThickness*0.5f);

        m_LeftScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / -2 - m_ScreenBoundaryThickness*0.5f);
        m_RightScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / 2 + m_ScreenBoundaryThickness*0.5f);


        // Move all of the screen boundary walls in front of our parent so none of them overlap with the boundary box

        m_UpperScreenBoundary.transform.position += transform.forward * (-0.01f);
        m_LowerScreenBoundary.transform.position += transform.forward * (-0.01f);
        m_LeftScreenBoundary.transform.position += transform.forward * (-0.01f);
        m_RightScreenBoundary.transform.position += transform.forward * (-0.01f);

    }


    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Vector3[] vertices = new Vector3[4];
		vertices[0] = transform.position + transform.up * (GetHeight() / 2) + transform.right * (GetWidth() / 2);
        vertices[1] = transform.position + transform.up * (GetHeight() / -2) + transform.right * (GetWidth() / 2);
        vertices[2] = transform.position + transform.up * (GetHeight() / -2) + transform.right * (GetWidth() / -2);
        vertices[3] = transform.position + transform.up * (GetHeight() / 2) + transform.right * (GetWidth() / -2);

        for (int i = 0; i < vertices.Length; i++)
        {
            // The modulo closes the outline: at i = 3 the line returns to vertex 0.
            Gizmos.DrawLine(vertices[(i+1)% vertices.Length], vertices[i]);
        }
    }
}
