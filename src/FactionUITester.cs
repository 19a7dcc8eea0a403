/*
 * Lays out every faction sprite as a UI Image in wrapped rows. Once the sprites arrive, a
 * coroutine adds one image per frame to the current row. Whenever the next image would make the
 * row wider than this object's rect, it starts a new row cloned from _originalLine.
 */
using System.Collections;
using System.Collections.Generic;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using UnityEngine;
using UnityEngine.UI;

public class FactionUITester : MonoBehaviour
{
    [SerializeField]
    private GameObject _instructionText;

    [SerializeField]
    private RectTransform _originalLine;

    [SerializeField]
    private Material _teamColorMaterial;

    private RectTransform _rect;

    private void Start()
    {
        _rect = GetComponent<RectTransform>();
        _instructionText.SetActive(false);
        // The sprite request completes asynchronously, and layout starts in its callback.
        SongsOfConquest.Client.UI.FactionUIMapping.Instance.GetAllFactionSprites(1).Wait(delegate (List<Sprite> list)
        {
            StartCoroutine(SetupSprites(list));
        });
    }

    private IEnumerator SetupSprites(List<Sprite> sprites)
    {
        RectTransform currentLine = _originalLine;
        foreach (Sprite sprite in sprites)
        {
            yield return new WaitForEndOfFrame();
            GameObject obj = new GameObject();
            Image image = obj.AddComponent<Image>();
            obj.AddComponent<FactionUINode>();
            image.sprite = sprite;
            // Only sprites whose name contains "Colorable" get a team-color node and the
            // team-color material.
            if (sprite.name.Contains("Colorable"))
            {
                obj.AddComponent<TeamColorUINode>();
                image.material = _teamColorMaterial;
            }

            image.SetNativeSize();
            obj.name = sprite.name;
            if (currentLine.rect.width + image.rectTransform.rect.width > _rect.rect.width)
            {
                RectTransform newLine = Instantiate(_originalLine);
                // The clone copies the template's children, so they are destroyed to leave an
                // empty row.
                foreach (object item in newLine.transform)
                {
                    Destroy((item as Transform).gameObject);
                }

                newLine.SetParent(this.transform);
                newLine.transform.localScale = Vector3.one;
                currentLine = newLine;
            }

            obj.transform.SetParent(currentLine);
            obj.transform.localScale = Vector3.one;
            // Native size is applied again after reparenting and resetting the scale.
            image.SetNativeSize();
        }

        yield return new WaitForEndOfFrame();
    }
}
