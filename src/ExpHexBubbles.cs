/*
 * Emits rising, fading bubble images. Every 0.4 to 0.8 seconds a copy of the bubble is placed
 * under this object, shifted and shrunk at random. Each copy floats up at 50 units per second for
 * 1 to 2 seconds and is then destroyed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ExpHexBubbles : MonoBehaviour {

    public GameObject bubble;
    public Vector2 spawnArea = new Vector2(100,10);

    // Use this for initialization
	void Start () {
        StartCoroutine(work());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    System.Collections.IEnumerator work()
    {
        while(true)
        {
            GameObject go = GameObject.Instantiate(this.bubble);
            go.transform.SetParent(this.transform,false);

            RectTransform rt = go.GetComponent<RectTransform>();
            // One random factor scales both axes, so spawn points lie on a line along spawnArea;
            // factor -0.5 gives an offset of (-50, -5).
            rt.anchoredPosition += spawnArea * Random.Range(-1,1f);
            rt.sizeDelta *= Random.Range(0.3f, 0.8f);
            this.StartCoroutine(life(rt, Random.Range(1, 2f)));
            yield return new WaitForSeconds(Random.Range(0.4f, 0.8f));
        }
    }

    System.Collections.IEnumerator life(RectTransform rt,float lifeTime)
    {
        float time = 0;
        Vector2 speed = new Vector2(0, 50);
        Image img = rt.GetComponent<Image>();
        Color c = img.color;
        while(time < lifeTime)
        {
            time += Time.deltaTime;
            rt.anchoredPosition += speed * Time.deltaTime;
            // Alpha falls by 1 over the whole lifetime, so a bubble that starts opaque is clear
            // when destroyed.
            c.a -= Time.deltaTime / lifeTime;
            img.color = c;
            yield return null;
        }
        GameObject.Destroy(rt.gameObject);
    }
}
