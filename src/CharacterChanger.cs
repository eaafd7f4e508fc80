/*
 * At Start, copies the mesh and material of the character prefab at the saved index onto the
 * player. CharacterManager.Instance must exist, and the index must be within its array.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterChanger : MonoBehaviour
{
    [SerializeField] MeshFilter mainCharMesh;
    [SerializeField] MeshRenderer mainCharMeshRender;
    void Start()
    {
        GameObject currentCharacter = CharacterManager.Instance.characters[CharacterManager.Instance.SelectedIndex];
        mainCharMesh.mesh = currentCharacter.GetComponent<MeshFilter>().sharedMesh;
        mainCharMeshRender.material = currentCharacter.GetComponent<MeshRenderer>().sharedMaterial;
    }
}
