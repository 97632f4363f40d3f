/*
 * Draws an integer as a row of digit sprites centred on this object, one prefab instance per
 * character, each showing the color or black-and-white sprite named after that character.
 */
using UnityEngine;

public class SpriteDigit : MonoBehaviour
{
    [SerializeField]
    private GameObject _digitPrefab;

    private const float DIGIT_WIDTH = 18f;
    private string _value;
    private float _length;
    private float _width;
    private string _spriteName;

    public void Load(int value, bool isColor = true)
    {
        // Registers the digits atlas before any sprite is looked up by name.
        SpriteLibrary.AddAtlas("Atlases/DigitsAtlas");
        _value = value.ToString();
        _length = _value.Length;
        _width = _length * DIGIT_WIDTH;
        _spriteName = "dgt_" + (isColor ? "color_" : "bw_");

        for (int i = 0; i < _length; i++ )
        {
            GameObject digitGO = (GameObject)Instantiate(_digitPrefab);
            if (digitGO == null)
            {
                continue;
            }

            digitGO.transform.parent = transform;
            // Positions are i·18 − (width − 18)/2, so 123 (width 54) puts its digits at −18, 0 and
            // 18.
            digitGO.transform.localPosition = new Vector3(i * DIGIT_WIDTH - (_width - DIGIT_WIDTH) * 0.5f, 0, 0);

            SpriteRenderer spriteRenderer = digitGO.GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                Destroy(digitGO);
                continue;
            }

            spriteRenderer.sprite = SpriteLibrary.TryGetSprite(_spriteName + _value[i]);
        }
    }
}
