/*
 * Once at Start, sets this grid's width to the widest width that holds a whole number of cells
 * inside the parent, and keeps the height unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SizeCenterController : MonoBehaviour
{
    private void Start()
    {
        var parent = (RectTransform)transform.parent;
        var rect = (RectTransform)transform;
        var grid = GetComponent<GridLayoutGroup>();
        // Example: parent 500, padding 10 and 10, cell 100, spacing 20 gives floor(500 / 120) = 4
        // columns, so the width is 4 × 120 + 20 − 20 = 480.
        rect.sizeDelta = new Vector2(Mathf.FloorToInt((parent.rect.width - grid.padding.left - grid.padding.right + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)) * (grid.cellSize.x + grid.spacing.x) + grid.padding.left + grid.padding.right - grid.spacing.x, rect.sizeDelta.y);
    }
}
