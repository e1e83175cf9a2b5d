/*
 * Runs the game's UI flow: one active screen at a time, popups stacked over a shared filter, and
 * scene theming by level. Buttons call its public methods; PlayCurrentLevel and the boost methods
 * forward to LevelController, while Win and Lose record results in Storage, show ads every third
 * game and open the result screens. Back navigation relies on a history stack that callers fill
 * with SaveCurrentScreen before calling Show, and showing the menu empties it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainController : MonoBehaviour {

#region Properties
#region Screens
[SerializeField]
private GameObject menuScreen;
[SerializeField]
private GameObject gameScreen;
[SerializeField]
private GameObject winScreen;
[SerializeField]
private GameObject loseScreen;
[SerializeField]
private GameObject levelInfoPopup;
[SerializeField]
private GameObject cookiePopup;
[SerializeField]
private GameObject irradiatePopup;
[SerializeField]
private GameObject universalPopup;

[SerializeField]
private GameObject popupContainer;
[SerializeField]
private GameObject popupFilter;

[SerializeField]
private GameObject noAdsButton;
[SerializeField]
private GameObject[] charityIcon;

[SerializeField]
private Image poster;
[SerializeField]
private RectTransform recepientPoint;
[SerializeField]
private RectTransform donorPoint;
[SerializeField]
private Transform environment;
private GameObject recepient;
private GameObject donor;

[SerializeField]
private Text currentLevelText;
[SerializeField]
private Text currentLevelScore;
[SerializeField]
private Text bloodFactLoseText;
[SerializeField]
private Text bloodFactWinText;
[SerializeField]
private Image levelInfoStars;
[SerializeField]
private Image levelInfoMode;
[SerializeField]
private Text levelInfoModeText;
[SerializeField]
private Image winScreenStars;
#endregion

[SerializeField]
private LevelController level;
[SerializeField]
private Camera gameCamera;
[SerializeField]
private GameObject popupScore;

[SerializeField]
private Sprite[] stars;
[SerializeField]
private Sprite[] winStars;

[SerializeField]
private GameObject[] backgrounds;
[SerializeField]
private Sprite[] posters;
[SerializeField]
private GameObject[] recepients;
[SerializeField]
private GameObject[] donors;

[SerializeField]
private Sprite[] modes;
[SerializeField]
private string[] modeTexts;

[SerializeField]
private string iosDonate;

private Stack<GameObject> screenHistory;
private GameObject currentScreen;
private GameObject currentPopUp;
/// <summary>
/// Only one earlier popup is remembered: a third ShowPopup overwrites lastPopup, so HidePopup can
/// step back one level at most.
/// </summary>
private GameObject lastPopup;

public int currentLevel = 1;
public int currentScore;

private static MainController instance;
#endregion

#region Getters
/// <summary>
/// True only while the game screen is current and the most recently shown popup is inactive;
/// ShowScore uses it to suppress score labels while a popup is open.
/// </summary>
public bool IsGame {
	get {
		return currentScreen == gameScreen && !currentPopUp.gameObject.activeSelf;
	}
}

public static MainController Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<MainController>();
            }
            return instance;
        }
    }
#endregion

#region Initialization
void Awake() {
	screenHistory = new Stack<GameObject>();
	currentScreen = menuScreen;

	UpdateEnvironment(false);

	AudioListener.volume = Storage.Instance.Sound ? 1 : 0;

	UpdateNoAdsButton();
	UpdateCharity();
}

public void UpdateNoAdsButton() {
	noAdsButton.SetActive(!Storage.Instance.NoAds);
}

public void UpdateCharity() {
	foreach (var icon in charityIcon) {
		icon.SetActive(Storage.Instance.Charity);
	}
}

/// <summary>
/// Picks one of five themes as level / 10 clamped to 0..4, so level 1 uses 0, level 25 uses 2 and
/// level 50 uses 4; without isLevel it always uses theme 0. Each call destroys the previous
/// recipient and donor before creating new ones.
/// </summary>
private void UpdateEnvironment(bool isLevel = false) {
	int level = 1;
	if (isLevel) {
		level = currentLevel;
	}
	foreach (var b in backgrounds) {
		b.SetActive(false);
	}
	backgrounds[Mathf.Clamp(level / 10, 0, 4)].SetActive(true);
	poster.sprite = posters[Mathf.Clamp(level / 10, 0, 4)];
	poster.SetNativeSize();
	if (recepient != null) {
		Destroy(recepient);
	}
	if (donor != null) {
		Destroy(donor);
	}
	recepient = Instantiate(recepients[Mathf.Clamp(level / 10, 0, 4)], environment);
	recepient.GetComponent<RectTransform>().position = recepientPoint.position;
	recepient.GetComponent<RectTransform>().localScale = Vector3.one;
	donor = Instantiate(donors[Mathf.Clamp(level / 10, 0, 4)], environment);
	donor.GetComponent<RectTransform>().position = donorPoint.position;
	donor.GetComponent<RectTransform>().localScale = Vector3.one;
}
#endregion

#region Buttons
public void SoundButton() {
	Storage.Instance.ToggleSound();
	AudioListener.volume = Storage.Instance.Sound ? 1 : 0;
}

public void ShareButton() {
	FacebookSharing.Instance.Share();
}

#endregion

#region Screens managing
public void PlayCurrentLevel() {
	UpdateEnvironment(true);
	Show(gameScreen);
	level.LoadLevel(currentLevel);
}

#region Game methods
/// <summary>
/// Spends one cookie and returns to the game screen, which also closes any open popup; with none
/// left it opens the cookie popup instead. Ignored while the level cannot be played.
/// </summary>
public void UseCookie() {
	if (!level.canPlay) {
		Debug.Log("return");
		return;
	}
	if (Storage.Instance.Cookie > 0) {
		AudioManager.Instance.PlaySound(SoundType.Upgrade);

		Storage.Instance.Cookie--;

		Show(gameScreen);

		level.UseCookie();
	}else {
		ShowPopup(cookiePopup);
	}
}

public void UseIrradiate() {
	if (!level.canPlay) {
		return;
	}
	if (Storage.Instance.Irradiate > 0) {
		AudioManager.Instance.PlaySound(SoundType.Upgrade);

		Storage.Instance.Irradiate--;

		level.UseIrradiate();
	}else {
		ShowPopup(irradiatePopup);
	}
}

public void UseUniversal() {
	if (!level.canPlay) {
		return;
	}
	if (Storage.Instance.Universal > 0) {
		AudioManager.Instance.PlaySound(SoundType.Upgrade);

		Storage.Instance.Universal--;

		level.UseUniversal();
	}else {
		ShowPopup(universalPopup);
	}
}
#endregion
/// <summary>
/// Makes the chosen level current and fills the info popup from Storage; the stored star count
/// indexes stars, and the level mode indexes both modes and modeTexts.
/// </summary>
public void ShowLevelInfo(int level) {
	currentLevel = level;
	levelInfoStars.sprite = stars[Storage.Instance.GetLevelStars(currentLevel)];
	currentLevelText.text = currentLevel.ToString();
	currentLevelScore.text = string.Format("{0:N0}", Storage.Instance.GetLevelScore(currentLevel));
	levelInfoMode.sprite = modes[(int)Storage.Instance.GetLevelInfo(currentLevel).Mode];
	levelInfoModeText.text = modeTexts[(int)Storage.Instance.GetLevelInfo(currentLevel).Mode];
	ShowPopup(levelInfoPopup);
}

public void Win(bool showScreen = false, int score = 0, int stars = 0) {
	currentScore = score;
	Storage.Instance.GameCount++;
	// Every third finished game shows an ad, so GameCount values 3, 6 and 9 trigger it; Lose
	// increments the same counter.
	if (Storage.Instance.GameCount > 0 && Storage.Instance.GameCount % 3 == 0) {
		Advertising.Instance.ShowAds();
	}
	if (showScreen) {
		AudioManager.Instance.PlaySound(SoundType.WinScreen);
		Show(winScreen);
		bloodFactWinText.text = TextManager.GetBloodFact(currentLevel);
		StartCoroutine(StarsAnimator(stars));
	}
	// Unlocks the next level only when the highest unlocked level is won, capped at 50; the theme
	// is then reset to theme 0 because UpdateEnvironment is called without isLevel.
	if (currentLevel == Storage.Instance.Level && currentLevel < 50) {
		Storage.Instance.Level++;
		UpdateEnvironment();
	}
	// Stars are saved only together with a better score, so a replay with more stars but a lower
	// score keeps the old stars.
	if (score > Storage.Instance.GetLevelScore(currentLevel)) {
		Storage.Instance.SetLevelScore(currentLevel, score);
		Storage.Instance.SetLevelStars(currentLevel, stars);
	}
}

public void BloodAnimation() {
	StartCoroutine(recepient.GetComponent<CharacterAnimation>().Blood());
}

/// <summary>
/// winStars[0] is the empty state and winStars[i] shows i stars, so the array needs stars + 1
/// entries; each star takes about 0.7 s of waiting, growing, swapping and shrinking.
/// </summary>
IEnumerator StarsAnimator(int stars) {
	winScreenStars.sprite = winStars[0];
	for (int i = 1; i <= stars; i++){
		yield return new WaitForSeconds(0.5f);
		winScreenStars.transform.DOScale(1.1f, 0.1f);
		yield return new WaitForSeconds(0.1f);
		winScreenStars.sprite = winStars[i];
        winScreenStars.transform.DOScale(1f, 0.1f);
		yield return new WaitForSeconds(0.1f);
	}
}

public void Lose(bool showScreen = false) {
	Storage.Instance.GameCount++;
	if (Storage.Instance.GameCount > 0 && Storage.Instance.GameCount % 3 == 0) {
		Advertising.Instance.ShowAds();
	}
	if (showScreen) {
		AudioManager.Instance.PlaySound(SoundType.LoseScreen);
		Show(loseScreen);
		bloodFactLoseText.text = TextManager.GetBloodFact(currentLevel);
	}
}

/// <summary>
/// Must be called before Show for BackButton to return to the screen being left.
/// </summary>
public void SaveCurrentScreen() {
	screenHistory.Push(currentScreen);
}

public void WebSite(string url) {
	Application.OpenURL(url);
}

/// <summary>
/// On Android the given popup opens; on any other platform the iosDonate address opens instead.
/// </summary>
public void Donate(GameObject popup) {
	if (Application.platform == RuntimePlatform.Android) {
		ShowPopup(popup);
	}else {
		WebSite(iosDonate);
	}
}

public void BackButton() {
	if (screenHistory.Count > 0) {
		
		Show(screenHistory.Pop());
	}
}

/// <summary>
/// Toggles between hidden (zero scale) and full size; any scale other than exactly zero, including
/// one mid-tween, counts as open.
/// </summary>
public void OpenButtonSet(RectTransform buttonsSet) {
	if (buttonsSet.localScale == Vector3.zero) {
		buttonsSet.DOScale(1, 0.6F).SetEase(Ease.OutBack);
	}else {
		buttonsSet.DOScale(0, 0.6F).SetEase(Ease.OutBack);
	}
}

/// <summary>
/// Any open popup is closed first, even when the screen stays the same; the switch is skipped for
/// the current screen or after a win. The game camera is active only on the game screen.
/// </summary>
public void Show (GameObject screen) {
	if (currentPopUp != null && currentPopUp.activeSelf) {
		currentPopUp.SetActive(false);
		popupFilter.SetActive(false);
	}
	if (currentScreen == screen || level.win) {
		return;
	}
	
	if (currentScreen != null) {
		currentScreen.SetActive(false);
	}

	currentScreen = screen;

	currentScreen.SetActive(true);

	if (currentScreen == menuScreen) {
		screenHistory.Clear();
	}

	if (currentScreen == gameScreen) {
		gameCamera.gameObject.SetActive(true);
	}else {
		gameCamera.gameObject.SetActive(false);
	}
}

/// <summary>
/// The previous popup stays active under the new one and is kept as lastPopup; the filter stays on
/// until the last popup is hidden.
/// </summary>
public void ShowPopup(GameObject popup) {
	if (level.win) {
		return;
	}
	if (currentPopUp != null && currentPopUp.activeSelf) {
		lastPopup = currentPopUp;
	}
	currentPopUp = popup;
	currentPopUp.SetActive(true);
	popupFilter.SetActive(true);
}

public void ShowScore(int value, Vector3 source) {
	if (IsGame) {
		GameObject popup = Instantiate(popupScore, popupContainer.GetComponent<RectTransform>());
		popup.GetComponent<RectTransform>().localScale = Vector3.one;
		// Converts the world point to pixels, scales to canvas reference units and moves the
		// origin to the centre: with reference width 1080 on a 540 px screen, pixel 270 maps to
		// 270 * 1080 / 540 - 540 = 0.
		Vector3 coord = new Vector3(Camera.main.WorldToScreenPoint(source).x * GetComponent<CanvasScaler>().referenceResolution.x / Screen.width - GetComponent<CanvasScaler>().referenceResolution.x / 2,
						Camera.main.WorldToScreenPoint(source).y * GetComponent<CanvasScaler>().referenceResolution.y / Screen.height - GetComponent<CanvasScaler>().referenceResolution.y / 2);
		popup.GetComponent<RectTransform>().localPosition = coord;
		popup.GetComponent<Text>().text = value.ToString();
	}
}

/// <summary>
/// Hiding the top popup makes the remembered one current again, since it was never deactivated;
/// with none remembered the filter is hidden too.
/// </summary>
public void HidePopup() {
	if (currentPopUp != null) {
		currentPopUp.SetActive(false);
		if (lastPopup != null) {
			currentPopUp = lastPopup;
			lastPopup = null;
		}else {
			popupFilter.SetActive(false);
		}
	}
}
#endregion
}
