/*
 * Tracks a level's score and star rating: InitializeScore sets three thresholds and resets, and
 * AddScore adds an amount based on bubble count, shows it through MainController and refreshes the
 * bar, stars and text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScoreController : MonoBehaviour {

//Contoller for score and stars system

#region Properties

[SerializeField]
private Image scoreBar;
[SerializeField]
private Image starsBar;
[SerializeField]
private Text scoreText;
[SerializeField]
private Sprite[] stars;
public int score;
public int starsCount;

public int scoreByBubble;
public float countMultiply;

private int star1;
private int star2;
private int star3;
#endregion

#region Public Methods
public void InitializeScore(int star1, int star2, int star3) {
	this.star1 = star1;
	this.star2 = star2;
	this.star3 = star3;
	score = 0;
	starsCount = 0;
	UpdateScore();
}

public void AddScore(int bubbles, Vector3 source) {
	// Grows faster than linearly: with scoreByBubble 10 and countMultiply 1.1, three bubbles give
	// round(10 * 3 * 1.331) = 40.
	int value = Mathf.RoundToInt(scoreByBubble * bubbles * Mathf.Pow(countMultiply, bubbles));
	score += value;
	MainController.Instance.ShowScore(value, source);
	UpdateScore();
}
#endregion

#region Private Methods
private void UpdateScore() {	
	if (score >= star3) {
		starsCount = 3;
	}else if (score >= star2) {
		starsCount = 2;
	}
	else if (score >= star1) {
		starsCount = 1;
	}
	else {
		starsCount = 0;
	}	
	
	starsBar.sprite = stars[starsCount];
	// A full bar equals star1 * 100 / 33, so reaching star1 fills about a third; with star1 330
	// the bar fills at 1000.
	scoreBar.DOFillAmount(score / (star1 / 33f * 100f), 0.5f);
	scoreText.text = score.ToString();
}
#endregion
}
