using UnityEngine;

/// <summary>
/// Plays its opening clip on start and a reopen clip when clicked; the name hides
/// UnityEngine.Animation inside this file's scope.
/// </summary>
public class Animation : MonoBehaviour
{
    private Animator anima;
    public GameObject[] card;
    // Start is called before the first frame update
    void Start()
    {
        anima = GetComponent<Animator>();
        anima.Play("wooden_start");
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Each Play call replaces the previous one on the same layer, so only the last state named
    /// here ends up running.
    /// </summary>
    private void OnMouseDown()
    {
        anima.Play("wooden_reopen");
        anima.Play("silver_reopen");
        anima.Play("golden_reopen");
        anima.Play("magical_reopen");
        
    }
}
