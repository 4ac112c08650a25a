/*
 * Displays a player's league rank and animates its change from lastRank to currentRank. Init picks
 * one child bucket by currentRank and shows the starting rank in it as an image or as text. It
 * also loads four AnimationSequenceParams prefabs whose named entries hold the timings, eases and
 * target values. Animate then builds a DOTween sequence for the tier. In the top ten, rank images
 * scale into each other; up to 100, the text scales and swaps; above that, the text counts, with a
 * sound and a particle burst in each tier. Init must run before Animate and AnimateSeasonEnd,
 * which read the bucket, text and params it sets.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using services;
using utils;

public class MastersLeagueRank : MonoBehaviour
{
    /// <summary>
    /// Passed to GetRankString for every displayed number, so it affects both the starting text and
    /// each counted value.
    /// </summary>
    public bool showHashSign = true;

    private int currentRank;
    private int lastRank;

    private Transform rankBucket;

    private TMP_Text rankText;

    private AnimationSequenceParams topTenSequenceParams;
    private AnimationSequenceParams top100SequenceParams;
    private AnimationSequenceParams toTopTenSequenceParams;
    private AnimationSequenceParams countUpSequenceParams;

    /// <summary>
    /// Example: currentRank 7 and lastRank 25 pick Top10 and show the text "#25" at 0.67 with all
    /// rank images hidden; currentRank 40 and lastRank 0 pick Top100 and show "#40" without the 0.8
    /// scaling.
    /// </summary>
    public void Init(int currentRank, int lastRank)
    {
        this.currentRank = currentRank;
        this.lastRank = lastRank;
        // Cleared so the check after the tier choice can tell whether the top-ten branch already
        // found its text.
        rankText = null;
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }

        // A zero lastRank means there is no previous rank, so the current one is shown from the
        // start.
        int spawnRank = lastRank != 0 ? lastRank : currentRank;
        if (currentRank <= 10)
        {
            rankBucket = transform.Find("Top10");
            rankText = rankBucket.Find("Text").GetComponent<TMP_Text>();
            foreach (Transform rankImage in rankBucket.Find("Images"))
			{
				rankImage.gameObject.SetActive(false);
			}

            if (lastRank > 10)
            {
                rankText.gameObject.SetActive(true);
                rankText.transform.localScale = 0.67f * Vector3.one;
            }
            else
            {
                rankText.gameObject.SetActive(false);
                // Looks up a child named Rank followed by spawnRank, for example Images/Rank3.
                var img = rankBucket.Find("Images/Rank" + spawnRank);
                img.gameObject.SetActive(true);
                img.localScale = Vector3.one;
            }
            
        }
        else if (currentRank <= 100)
        {
            rankBucket = transform.Find("Top100");
        }
        else if (currentRank <= 1000)
        {
            rankBucket = transform.Find("Top1000");
        }
        else if (currentRank <= 10000)
        {
            rankBucket = transform.Find("Top10000");
        }
        else
        {
            rankBucket = transform.Find("Default");
        }
        rankBucket.gameObject.SetActive(true);

        if (rankText == null)
        {
            rankText = rankBucket.Find("Text").GetComponent<TMP_Text>();
            if (lastRank != 0)
            {
                // Text for a rank that will animate starts smaller, at 0.8, and Animate scales it
                // from there.
                rankText.transform.localScale = 0.8f * Vector3.one;
            }
        }

        rankText.text = GetRankString(spawnRank, false, showHashSign);

        // Each params prefab is instantiated and parented to this object, so every Init call adds
        // another set.
        topTenSequenceParams = Instantiate(Resources.Load("Prefabs/SequenceParams/MasterLeagueRank_Top10") as GameObject).GetComponent<AnimationSequenceParams>();
        topTenSequenceParams.transform.SetParent(transform);

        top100SequenceParams = Instantiate(Resources.Load("Prefabs/SequenceParams/MasterLeagueRank_Top100") as GameObject).GetComponent<AnimationSequenceParams>();
        top100SequenceParams.transform.SetParent(transform);

        toTopTenSequenceParams = Instantiate(Resources.Load("Prefabs/SequenceParams/MasterLeagueRank_ToTop10") as GameObject).GetComponent<AnimationSequenceParams>();
        toTopTenSequenceParams.transform.SetParent(transform);

        countUpSequenceParams = Instantiate(Resources.Load("Prefabs/SequenceParams/MasterLeagueRank_CountUp") as GameObject).GetComponent<AnimationSequenceParams>();
        countUpSequenceParams.transform.SetParent(transform);
    }

    /// <summary>
    /// Lifts the Top10 bucket 20 units and shrinks it to 0.8 for the season-end layout.
    /// </summary>
    public void AdjustForSeasonEnd()
	{
		transform.Find("Top10").localPosition = new Vector3(0, 20);
		transform.Find("Top10").localScale = 0.8f * Vector3.one;
	}

    /// <summary>
    /// Ranks up to 100 use the bucket's own ClimbPS; ranks 101 to 3000 use a fast, medium or slow
    /// emitter on this object; above 3000 no emitter plays.
    /// </summary>
    public void AnimateSeasonEnd()
	{
		Transform climbPS = null;
		if (currentRank <= 100)
		{
			climbPS = rankBucket.Find("ClimbPS");
		} else if (currentRank <= 1000)
		{
			climbPS = transform.Find("ClimbPS_Fast");
		} else if (currentRank <= 2000)
		{
			climbPS = transform.Find("ClimbPS_Medium");
		} else if (currentRank <= 3000)
		{
			climbPS = transform.Find("ClimbPS_Slow");
		}

		if (climbPS != null)
		{
			climbPS.gameObject.SetActive(true);
			climbPS.GetComponent<ParticleSystem>().Play();
		}
	}

    public void Animate()
    {
        Sequence sequence = DOTween.Sequence();
        TweenParams tweenParams;

		// In the top ten, the last rank is an image if lastRank was also in the top ten and the
		// text otherwise, and the params set is chosen to match.
		if (currentRank <= 10)
		{
            /// current rank animations
            Transform currentRankTransform = rankBucket.Find("Images/Rank" + currentRank);
            currentRankTransform.localScale = Vector3.zero;
            currentRankTransform.gameObject.SetActive(true);

            /// last rank animations
            Transform lastRankTransform = lastRank <= 10 ? rankBucket.Find("Images/Rank" + lastRank) : rankText.transform;
            AnimationSequenceParams sequenceParams = lastRank <= 10 ? topTenSequenceParams : toTopTenSequenceParams;

            /// play sounds animation
            sequence.InsertCallback(0,
            delegate
            {
                SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_TOP_10, 0, 0.9f);
            }
            );

            /// last rank animation
            tweenParams = sequenceParams["last scale"];
            if (tweenParams != null)
            {
                sequence.Insert(tweenParams.start, lastRankTransform
                    .DOScale(tweenParams.floatValue, tweenParams.duration)
                    .SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));
            }

			tweenParams = sequenceParams["current scale"];
			if (tweenParams != null)
			{
				sequence.Insert(tweenParams.start, currentRankTransform
					.DOScale(tweenParams.floatValue, tweenParams.duration)
					.SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));
			}

			/// particle effect animation
            ParticleSystem ps = rankBucket.Find("ClimbPS").GetComponent<ParticleSystem>();
            ps.transform.localPosition = new Vector3(0, sequenceParams["rank ps init pos y"].floatValue);
            ps.transform.localScale = sequenceParams["rank ps init scale"].vector3Value;
            sequence.InsertCallback(sequenceParams["rank ps start"].floatValue, ps.Play);
            tweenParams = sequenceParams["ps move"];
            if (tweenParams != null)
            {
                sequence.Insert(tweenParams.start, ps.transform
                    .DOLocalMoveY(tweenParams.floatValue, tweenParams.duration)
                    .SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));
            }

            tweenParams = sequenceParams["ps scale"];
            if (tweenParams != null)
            {
                sequence.Insert(tweenParams.start, ps.transform
                    .DOScale(tweenParams.vector3Value, tweenParams.duration)
                    .SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));
            }

        }
        else if (currentRank <= 100)
        {
            AnimationSequenceParams sequenceParams = top100SequenceParams;

            /// play sounds animation
            sequence.InsertCallback(0,
            delegate
            {
                SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_TOP_100, 0, 0.9f);
            }
            );

            /// last rank animation
            tweenParams = sequenceParams["last scale"];
            if (tweenParams != null)
            {
                // The text scales to the "last scale" value and only then switches to currentRank,
                // so the new number appears at that point before "current scale" resizes it.
                sequence.Insert(tweenParams.start, rankText.transform
                    .DOScale(tweenParams.floatValue, tweenParams.duration)
                    .SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y)
                    .OnComplete
                    (
                        delegate
                        {
                            rankText.text = GetRankString(currentRank, false, showHashSign);
                        }
                    )
                    );
            }

            tweenParams = sequenceParams["current scale"];
            if (tweenParams != null)
            {
                sequence.Insert(tweenParams.start, rankText.transform
                    .DOScale(tweenParams.floatValue, tweenParams.duration)
                    .SetEase(tweenParams.ease, tweenParams.easeParams.x, tweenParams.easeParams.y));
            }

            /// particle effect animation
            ParticleSystem ps = rankBucket.Find("ClimbPS").GetComponent<ParticleSystem>();
            sequence.InsertCallback(sequenceParams["rank ps start"].floatValue, ps.Play);
        }
        else
        {
            AnimationSequenceParams sequenceParams = countUpSequenceParams;
            tweenParams = sequenceParams["text count"];

            // Example: lastRank 1500 and currentRank 1420 give 80, so OutQuad, the medium sound
            // and ClimbPS_Medium; a gap under 50 counts linearly and 100 or more uses OutQuart.
            int rankDiff = Mathf.Abs(lastRank - currentRank);
            Ease ease;
            string countSpeed;
            if (rankDiff < 50)
            {
                ease = Ease.Linear;
                countSpeed = "Slow";
            }
            else
            {
                if (rankDiff < 100)
                {
                    ease = Ease.OutQuad;
                    countSpeed = "Medium";
                }
                else
                {
                    ease = Ease.OutQuart;
                    countSpeed = "Fast";
                }
            }
            // These emitters live on this object, not inside the bucket, and are activated before
            // the sequence plays them.
            ParticleSystem ps = transform.Find("ClimbPS_" + countSpeed).GetComponent<ParticleSystem>();
            ps.gameObject.SetActive(true);

            if (tweenParams != null)
            {
                // Interpolates the number as a float from lastRank to currentRank and rounds each
                // step for display.
                sequence.Insert(tweenParams.start, DOVirtual.Float(lastRank, currentRank, tweenParams.duration, f => { rankText.text = GetRankString(Mathf.RoundToInt(f), false, showHashSign); }).SetEase(ease));
                
                if (countSpeed == "Slow")
                {
                    Debug.Log("playing slow");
                    sequence.InsertCallback(tweenParams.start, delegate { SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_SLOW, 0, 0.9f); });
                }
                else if(countSpeed == "Medium")
                {
                    Debug.Log("playing medium");
                    sequence.InsertCallback(tweenParams.start, delegate { SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_MEDIUM, 0, 0.9f); });
                }
                else
                {
                    Debug.Log("playing fast");
                    sequence.InsertCallback(tweenParams.start, delegate { SoundsManager.PlaySound(SFX.SFX_MATCH_END_RANK_FAST, 0, 0.9f); });
                }
            }

            if (tweenParams != null)
            {
                // Scales the text back to 1 over the same span as the count, undoing the 0.8 that
                // Init applies when lastRank is nonzero.
                sequence.Insert(tweenParams.start, rankText.transform.DOScale(1, tweenParams.duration).SetEase(Ease.Linear));
            }
            sequence.InsertCallback(sequenceParams["rank ps start"].floatValue, ps.Play);

        }
    }

    /// <summary>
    /// The full form, used when rank is at most 1000 or isShort is false, groups thousands by the
    /// current culture; for example, 12345 gives "#12,345" with a comma separator. The short form
    /// gives "TOP 2000" for 1001 to 2000, "TOP 5000" for 2001 to 5000, and an empty string above
    /// that.
    /// </summary>
    public static string GetRankString(int rank, bool isShort, bool showHashSign = true)
    {
        if (rank <= 1000 || isShort == false)
        {
            return showHashSign ? $"#{rank:#,0}" : $"{rank:#,0}";
        }
        else if (1000 < rank && rank <= 2000)
        {
            return "TOP 2000";
        }
        else if (2000 < rank && rank <= 5000)
        {
            return "TOP 5000";
        }
        return string.Empty;
    }


}
