/*
 * Renders a LeaderboardData reply into a fixed pool of row objects inside a scroll view, spreading
 * the work over frames in a coroutine. Initialize hides everything, stops any earlier fill and
 * resets the scroll before it starts a new fill, so a later reply replaces an unfinished one.
 * After the listed rows, a separate player row is added when the player is absent from the rows
 * and placed beyond 100th. The view then animates toward the player's place.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class LeaderboardTable : MonoBehaviour {

    [SerializeField]
    private LeaderboardTableRow[] rowsPool;
    [SerializeField]
    private LeaderboardTableRow playerRow;
    [SerializeField]
    private Transform dots;
    [SerializeField]
    private ScrollRect scroll;
    
	[SerializeField]
    private CustomLayout layout;
	
	
    private LeaderboardData data;
    private bool meAlreadyShown;
    private int rowNumber;

    void Awake() {
        clear();
    }

    /// <summary>
    /// Инициализирует таблицу
    /// </summary>
    public void Initialize(LeaderboardData data) {
        Debug.Log("Initialize table with data:  mode=" + data.mode + " rows=" + data.rows.Count);

        clear();
        StopAllCoroutines();
        // A normalized y of 1 scrolls to the top, where first place is.
        scroll.normalizedPosition = Vector2.one;
        meAlreadyShown = false;
        this.data = data;
        rowNumber = 1;
        StartCoroutine(initialize());
    }

    private IEnumerator initialize() {
        yield return null;
        int myPlace = data.myPlace;
        while (rowNumber <= data.rows.Count) {
            // The dots object becomes visible only when there is at least one row.
            dots.gameObject.SetActive(true);
            // rows are read back to front, so rowNumber 1 is the last element at place 1. More rows than
            // rowsPool entries throws.
            int index = data.rows.Count - rowNumber;
            // place always equals rowNumber. Setting the sibling index to place - 1 orders the
            // children by place for the layout.
            int place = data.rows.Count - index;
            // The player is matched on score, username and car id together. Any entry equal in all
            // three is also highlighted.
            bool isMine = data.me != null && data.rows[index].Score == data.me.Score && data.rows[index].Username == data.me.Username && data.rows[index].CarId == data.me.CarId;
            rowsPool[index].transform.SetSiblingIndex(place - 1);
            rowsPool[index].Initialize(data.rows[index], place, isMine);
            if (isMine) {
                meAlreadyShown = true;
                myPlace = place;
            }
            // The layout is rebuilt and one frame yielded every fifth row and after the last. For
            // 12 rows this happens after rows 5, 10 and 12.
            if (rowNumber % 5 == 0 || rowNumber == data.rows.Count) {
                layout.Recalculate();
                yield return null;
            }
            rowNumber++;
        }

        // After a full loop rowNumber is Count + 1, so the second condition holds whenever the
        // loop finished.
        if (!meAlreadyShown && data.rows.Count == rowNumber - 1) {
            // This flag is set even when no player row is added below, so the view still scrolls,
            // using data.myPlace.
            meAlreadyShown = true;
            if (data.me != null && data.myPlace > 100) {
                playerRow.transform.SetAsLastSibling();
                playerRow.Initialize(data.me, data.myPlace, true);
            }
        }

        layout.Recalculate();
        yield return null;
        if (meAlreadyShown) {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            float contentHeight = scrollRect.content.rect.height;
            float viewHeight = scrollRect.viewport.rect.height;
            float maxScrollContent = contentHeight - viewHeight;
            float oneElementHeight = 37f;
            // Centres the player's row in the viewport using 37 per row, which is 35 height plus a
            // 2 gap as in CustomLayout. Place 20 in a 300-high view gives 740 - 150 = 590, limited
            // to content height minus view height.
            float newY = Mathf.Clamp((myPlace * oneElementHeight) - (viewHeight / 2), 0f, maxScrollContent);
            StartCoroutine(goToScrollPosition(newY));
        }
    }

    private IEnumerator goToScrollPosition(float target) {
        // The slide always starts from 0, the top, not from the current offset. It takes about one
        // second, because i advances by frame time.
        float startPos = 0f;
        for (float i = 0f; i < 1f; i += Time.deltaTime) {
            scroll.content.anchoredPosition = new Vector2(0f, Mathf.Lerp(startPos, target, i));
            yield return null;
        }
        scroll.content.anchoredPosition = new Vector2(0f, target);
    }

    private void clear() {
        foreach (LeaderboardTableRow row in rowsPool) {
            row.SetActive(false);
        }
        playerRow.SetActive(false);
        dots.gameObject.SetActive(false);
    }
}
