/*
 * Plays a sprite-sheet animation by showing one cell of a columns × rows grid on the renderer's
 * shared material, advancing at framesPerSecond. Start sets the cell size and starts the looping
 * coroutine, and OnValidate returns to the first cell when inspector values change. Because the
 * material is shared, every renderer using it shows the same frame.
 */
using System.Collections;
using UnityEngine;

public class TextureSheetAnimation : MonoBehaviour
{
    public int columns = 2;
    public int rows = 2;
    public float framesPerSecond = 10f;
    private int index = 0;

    void Start()
    {
        //animate the texture
        StartCoroutine(updateTiling());

        // Each cell spans 1/columns by 1/rows of the texture; a 2 × 2 grid gives (0.5, 0.5).
        Vector2 size = new Vector2(1 / (float)columns, 1 / (float)rows);
        GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
    }

    IEnumerator updateTiling()
    {
        while(true)
        {
            //move to the next index
            index++;

            //if we run out, reset to zero
            if (index >= rows * columns)
                index = 0;

            //update the texture
            Vector2 offset = new Vector2((float)index / columns - (index / columns), (float)(index / columns) / rows);
            // The offset above uses the column fraction (index/columns minus its whole part) for x
            // and row/rows for y; with 2 × 2 and index 3 it is (0.5, 0.5).
            Vector2 size = new Vector2(1 / (float)columns, 1 / (float)rows);
           
            GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
            GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);
            

            //wait for next frame
            yield return new WaitForSeconds(1f / framesPerSecond);
        }
    }

    private void OnValidate()
    {
        // Resets to the first cell so inspector edits show frame zero with the new tiling.
        index = 0;

        //update the texture
        Vector2 offset = new Vector2((float)index / columns - (index / columns), (float)(index / columns) / rows);
        Vector2 size = new Vector2(1 / (float)columns, 1 / (float)rows);
        
        GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
        GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);
    }

}
