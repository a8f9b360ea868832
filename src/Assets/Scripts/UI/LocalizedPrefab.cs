/// <summary>
/// On Start, loads a named prefab through ABM and places the loaded object either under this object
/// or in this object's place among its siblings. In the second case this placeholder is destroyed.
/// When setAsFirstSibling is set, the object is then moved to the front of its new parent.
/// </summary>
public class LocalizedPrefab : UnityEngine.MonoBehaviour {
    [UnityEngine.SerializeField]
    private string prefabName;

    [UnityEngine.SerializeField]
    private bool addAsChild;
    [UnityEngine.SerializeField]
    private bool setAsFirstSibling;

    private void Start() {
        Singleton<ABM>.Instance.GetPrefabAsync( prefabName, ( UnityEngine.GameObject bg ) => {
            if ( addAsChild ) {
                bg.transform.SetParent( transform, false );
            } else {
                bg.transform.SetParent( transform.parent, false );
                // Takes this object's sibling index before the Destroy below, so the loaded object
                // occupies the placeholder's slot.
                bg.transform.SetSiblingIndex( transform.GetSiblingIndex() );
                Destroy( gameObject );
            }

            if ( setAsFirstSibling ) {
                bg.transform.SetAsFirstSibling();
            }
        } );
    }
}
