/*
 * Lays a horizontal strip of fog sprites between two x positions through one lazily created shared
 * instance. The overloads narrow pillows to game objects to x coordinates, and the float overload
 * clears the previous strip before sizing and spawning a new one. Spawned transforms are kept in a
 * list so RemoveFog can destroy them later.
 */
using System.Collections.Generic;
using UnityEngine;

public class FogOfWar
{
    private static FogOfWar _instance;

    // default fog pillow
    private SpriteRenderer fogPrefab;

    private float xStartPos;
    private int fogObjectAmount;
    private float fogObjectWidth;
    private float fogTotalLength;

    public const int FOG_OBJECTS_LIMIT_NUMBER = 20;

    private List<Transform> fogObjectList = new List<Transform>();

    private FogOfWar()
    {
        // set up sprite
        if (this.fogPrefab == null)
        {
            this.fogPrefab = Resources.Load<SpriteRenderer>("Sprites/FogOfWar");
        }

        // Fixed step between neighbouring sprites; it is used both to count the sprites and to
        // place them.
        this.fogObjectWidth = 415f;
    }

    public static FogOfWar instance
    {
        get
        {
            // Built on first access; later calls return the same object and its fog list.
            if (_instance == null)
            {
                _instance = new FogOfWar();
            }
            return _instance;
        }
    }

    public void CreateFog(Pillow fromPillow, Pillow toPillow)
    {
        if (fromPillow != null && toPillow != null)
        {
            CreateFog(fromPillow.gameObject, toPillow.gameObject);
        }
        else
        {
            Debug.LogWarning("Pillows for fog are null! Fog hasn't been created.");
        }
    }

    public void CreateFog(GameObject fromObject, GameObject toObject)
    {
        if (fromObject != null && toObject != null)
        {
            float x0 = fromObject.transform.position.x;
            float x1 = toObject.transform.position.x;

            CreateFog(x0, x1);
        }
        else
        {
            Debug.LogWarning("Game objects for fog are null! Fog hasn't been created.");
        }
    }

    public void CreateFog(float startXPos, float finishXPos)
    {
        // Runs before the length check, so even a rejected range removes the existing fog.
        RemoveFog();

        xStartPos = startXPos; // get new start point
        fogTotalLength = finishXPos - xStartPos; // and calculate total length

        // A finish at or left of the start gives zero or negative length and spawns nothing.
        if (fogTotalLength > 0)
        {
            // For a length of 1000: 1000 / 415 = 2.41, which truncates to 2, and adding 1 gives 3
            // sprites at offsets 0, 415 and 830.
            fogObjectAmount = (int)(fogTotalLength / fogObjectWidth) + 1; // calculate total amount of objects

            // Lengths of 8300 or more would need over 20 sprites, so they are cut to 20 and the
            // last sprite sits at offset 19 * 415 = 7885.
            if (fogObjectAmount > FOG_OBJECTS_LIMIT_NUMBER)
            {
                Debug.LogWarning("Fog of war is too big! Fog object amount is " + fogObjectAmount + ". Reducing it to " + FOG_OBJECTS_LIMIT_NUMBER);
                fogObjectAmount = FOG_OBJECTS_LIMIT_NUMBER;
            }

            CreateFogObjects();
        }
        else
        {
            Debug.LogWarning("Points for fog are in incorrect arrangement! Fog hasn't been created.");
        }
    }

    private void CreateFogObjects()
    {
        for (int i = 0; i < fogObjectAmount; i++)
        {
            Vector3 newPosition = CalcFogObjectPosition(i);

            SpriteRenderer newSprite = SpriteRenderer.Instantiate(fogPrefab, newPosition, Quaternion.identity);

            if (newSprite != null)
            {
                // The integer Range excludes its maximum, so 1 to 49 is added to vary draw order
                // between overlapping sprites.
                newSprite.sortingOrder += UnityEngine.Random.Range(1, 50); // to avoiding same 'depth' issue

                Transform newTransform = newSprite.transform;
                newTransform.gameObject.name = "Fog object " + i;
                fogObjectList.Add(newTransform);
            }
        }
    }

    private Vector3 CalcFogObjectPosition(int index)
    {
        float random = 0; // each fog object is positioned by a fixed step from the start, but with random filler! (to make it look like a cloud)
        if (index > 0)
        {
            // The float Range includes both ends, so later sprites shift left by 1 to 50.
            random = UnityEngine.Random.Range(1f, 50f); // only the first is in starting point
        }

        // With start 100, index 2 and random 10, x is 100 - 10 + 830 = 920; y and z stay 0.
        float xPos = xStartPos - random + fogObjectWidth * index;
        Vector3 newPos = new Vector3(xPos, 0, 0);

        return newPos;
    }

    public void RemoveFog()
    {
        for (int i = 0; i < fogObjectList.Count; i++)
        {
            // Objects already destroyed elsewhere compare equal to null in Unity and are skipped.
            if (fogObjectList[i] != null && fogObjectList[i].gameObject != null)
            {
                GameObject.Destroy(fogObjectList[i].gameObject);
            }
        }

        fogObjectList.Clear(); // remove all the objects!
    }
}
