/*
 * Lays out a checkerboard sized to a board of width by height cells. Each row's cells are scaled
 * to fit a seven-cell area, shifted to stay centered where a seven-cell row would sit, and
 * extended by cloning. The rows are then treated the same way vertically.
 */
using System;

using DG.Tweening;

using UnityEngine;

using Random = UnityEngine.Random;


namespace view
{
    public class BackgroundUnder : MonoBehaviour
    {
        public Vector3 Scale { get; private set; }

        public Transform Checkers { get; private set; }

        public void InitCheckers(int width, int height)
        {
            Checkers = transform.Find("Checkers");

            // The tighter dimension decides one uniform scale: width 10 and height 5 give min(0.7,
            // 1.4) = 0.7.
            float maxScale = 7f / width;
            float maxHeight = 7f / height;
            Scale = Mathf.Min(maxScale, maxHeight) * Vector3.one;

            string[] rows = { "Row", "RowAlternate" };

            foreach (string rowName in rows)
            {
                Transform row = Checkers.Find(rowName);

                row.GetChild(0).localScale = Scale;
                row.GetChild(1).localScale = Scale;

                Vector3 start = row.GetChild(0).position;
                // dir is the spacing between the first two cells; changing localScale does not
                // move them, so this is the original step.
                Vector3 dir = row.GetChild(1).position - start;

                Vector3 end = start + dir * Scale.x * (width - 1);

                Vector3 avgStartEnd = (start + end) / 2;

                Vector3 tempEnd = start + dir * 6;
                Vector3 baseAvgStartEnd = (start + tempEnd) / 2;

                // diff recenters the row on the midpoint of a seven-cell row at the original
                // spacing: for width 5, Scale 1.4 puts the end at 5.6 steps and the center at 2.8,
                // against a base center of 3, so diff is 0.2 steps.
                var diff = (baseAvgStartEnd - avgStartEnd);

                row.GetChild(0).position += diff;

                row.GetChild(1).position = row.GetChild(0).position + dir * Scale.x;

                // Each pass copies the second-to-last cell and places it one scaled step past the
                // last, so the two cell kinds alternate while width - 2 cells are added.
                for (int i = 0; i < width - 2; i++)
                {
                    Transform transform = row.GetChild(row.childCount - 2);
                    Transform last = row.GetChild(row.childCount - 1);

                    Transform toClone = transform;

                    Transform clone = Instantiate(toClone, last.position + dir * Scale.x, Quaternion.identity, row);
                    clone.name = transform.name;
                }
            }

            {
                // The vertical pass treats the children of Checkers as rows, so the rows built
                // above are cloned whole and stacked at Scale.y spacing.
                Vector3 start = Checkers.GetChild(0).position;
                Vector3 dir = Checkers.GetChild(1).position - start;

                Vector3 end = start + dir * Scale.y * (height - 1);

                Vector3 avgStartEnd = (start + end) / 2;

                Vector3 tempEnd = start + dir * 6;
                Vector3 baseAvgStartEnd = (start + tempEnd) / 2;

                var diff = (baseAvgStartEnd - avgStartEnd);

                Checkers.GetChild(0).position += diff;

                Checkers.GetChild(1).position = Checkers.GetChild(0).position + dir * Scale.y;

                for (int i = 0; i < height - 2; i++)
                {
                    Transform transform = Checkers.GetChild(Checkers.childCount - 2);
                    Transform last = Checkers.GetChild(Checkers.childCount - 1);

                    Transform toClone = transform;

                    Transform clone = Instantiate(toClone, last.position + dir * Scale.y, Quaternion.identity, Checkers);
                    clone.name = transform.name;
                }
            }
        }
    }
}
