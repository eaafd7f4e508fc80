/*
 * Pulses the logo's alpha down to 0.6 and back up to 1 at 0.2 per second, while a coroutine
 * started in Start waits two seconds and then loads the Home scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TurnScene : MonoBehaviour
{
    public Image Logo;
    int time_i;
    private float time_f;
    private bool isUP;
    private float value = 1.0f;

    void Start()
    {
        StartCoroutine(Turn());
    }
    void Update()
    {
        if (!isUP) { 
            // Going from 1 to 0.6 at 0.2 per second takes two seconds, so the scene changes at
            // about the end of the first dip.
            value -= Time.deltaTime*0.2f;
            if (value <= 0.6f)
                isUP = true;
            Logo.color = new Color(1, 1, 1, value);
        }
        if (isUP) {
            value += Time.deltaTime * 0.2f;
            if (value >=1f)
                isUP = false;
            Logo.color = new Color(1, 1, 1, value);
        }
    }
    IEnumerator Turn() {
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene("Home");
    }
}
