/*
 * Runs a results table whose rows are the children of rowsContainer, plus one animated player row
 * that can move up past others. moveRowTo reorders the animated row in the hierarchy but keeps
 * each row's content at its old world position. A coroutine then slides the contents back to their
 * slots, so the reorder appears animated. speedFactor scales the slide and is reset to 1 by
 * initializeRow.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TableController : MonoBehaviour {

    [SerializeField]
    private TableRowController animatedRow;
    [SerializeField]
    private Transform rowsContainer;
    [SerializeField]
    private Text[] placeFields;

    public float speedFactor { get; set; }

    public void initializeRow(int index, string name, int score) {
        getRow(index).initialize(name, score);
        speedFactor = 1f;
    }

    public void clearRow(int index) {
        getRow(index).clear();
    }

    public void initializePlayer(string name, int score) {
        animatedRow.initialize(name, score, true);
    }

    public void setPlacesFrom(int from) {
        for (int i = 0; i < placeFields.Length; i++) {
            // The labels are consecutive: starting from 4, three fields read 4, 5, 6.
            placeFields[i].text = (from + i).ToString();
        }
    }

    public void moveRowTo(int index) {
        int startIndex = animatedRow.transform.GetSiblingIndex();
        TableRowController row = null;

        // Only upward moves are handled. An index at or below the current sibling index does
        // nothing.
        if (startIndex > index) {
            row = getRow(index);
            // Content positions are read before the reorder, because ForceUpdateCanvases rebuilds
            // the layout and moves the rows to their new slots.
            Vector3 firstRowContentPos = getRow(index + 1).getContentPosition();
            Vector3 newRowContentPos = row.getContentPosition();
            Vector3 animatedRowContentPosition = animatedRow.getContentPosition();
            animatedRow.transform.SetSiblingIndex(index);
            Canvas.ForceUpdateCanvases();
            row.setContentPosition(newRowContentPos);
            animatedRow.setContentPosition(animatedRowContentPosition);
            
            // getRow(i) now returns the row formerly at i-1. Its post-move position equals the
            // pre-move position of the next row, so this chain puts every shifted row's content
            // back at its old screen spot.
            for (int i = index + 2; i <= startIndex; i++) {
                row = getRow(i);
                Vector3 buf = row.getContentPosition();
                row.setContentPosition(firstRowContentPos);
                firstRowContentPos = buf;
            }
            StartCoroutine(moveContentToStartPosition());
        }
    }

    private TableRowController getRow(int index) {
        Transform row = rowsContainer.GetChild(index);
        return row.GetComponent<TableRowController>();
    }

    private IEnumerator moveContentToStartPosition() {
        TableRowController[] rows = rowsContainer.GetComponentsInChildren<TableRowController>();
        bool moving = true;
        while (moving) {
            moving = false;
            foreach (TableRowController row in rows) {
                // A row slides home only when it is the animated row or the rising animated
                // content has reached it. As a result, the rows fall back one after another.
                if (row == animatedRow || row.isUnder(animatedRow.getContentPosition().y)) {
                    row.moveToZeroPosition(speedFactor);
                }
                // The loop ends once every row's content sits at local y 0.
                if (!row.isZeroPosition()) {
                    moving = true;
                }
            }
            yield return null;
        }
    }

}
