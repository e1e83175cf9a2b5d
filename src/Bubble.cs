/*
 * Stores a bubble's type and state and tells LevelController when a moving bubble touches one on
 * the grid. It also removes bubbles with the matching visual effect. Nuclear bubbles shrink and
 * spin away over two seconds. Other bubbles vanish at once and spawn an explosion only when they
 * were not free and a game is running. UpdateEffect turns on the extra effect objects for the On
 * and Nuclear types.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
	
public class Bubble : MonoBehaviour {

	public BallType ballType;
	public BallState ballState;

	[SerializeField] private GameObject ballExplosion;
	[SerializeField] private GameObject universalEffect;
	[SerializeField] private GameObject nuclearEffect;

	public bool IsBloodBubble
	{
		get
		{
			// Depends on enum order: Blood1 … Blood8 are the blood bubbles; Nuclear is none.
			return ballType >= BallType.Blood1 && ballType <= BallType.Blood8;
		}
	}

	void OnTriggerEnter2D(Collider2D col)
	{
		// Only the bubble already on the grid reports the contact, passing the free bubble first,
		// so each touching pair is handled from one side.
		if (col.GetComponent<Bubble> () != null)
		if (col.GetComponent<Bubble> ().ballState == BallState.Free && ballState == BallState.OnGrid)
		{
            LevelController.Instance.SetBallOnGrid(col.gameObject, gameObject);
		}
	}

	void OnTriggerExit2D(Collider2D col)
	{
		// Leaving contact is handled exactly like entering it, so the free bubble is snapped even
		// if the enter event was missed.
		if (col.GetComponent<Bubble> () != null)
		if (col.GetComponent<Bubble> ().ballState == BallState.Free && ballState == BallState.OnGrid)
		{
            LevelController.Instance.SetBallOnGrid(col.gameObject, gameObject);
		}
	}

	void OnColliderEnter2D(Collider2D col)
	{
		if (col.GetComponent<Bubble> () != null)
		if (col.GetComponent<Bubble> ().ballState == BallState.OnGrid && ballState == BallState.Free)
		{
			LevelController.Instance.SetBallOnGrid (gameObject, col.gameObject);
		}
	}

	public Transform GetSpriteTransform 
	{
		// Looks up a child by the exact name Sprite and returns null if no such child exists.
		get{ return transform.FindChild("Sprite"); }
	}

    public void FallBubble()
    {
        // The public Destroy below is called by name five seconds later.
        Invoke("Destroy", 5);
    }

	public void Destroy()
	{
	    if (ballType == BallType.Nuclear)
        {
            StartCoroutine(DestroyNuclearBubble(2f));
            return;
        }
	    
        if (ballState != BallState.Free && MainController.Instance.IsGame)
	        Instantiate(ballExplosion, transform.position, transform.rotation);
		Destroy (gameObject);
	}

    private IEnumerator DestroyNuclearBubble(float duration)
    {
        // Both tweens use Ease.InBack, so the bubble pulls back a little before shrinking to zero
        // and turning half a circle.
        transform.DOScale(0f, duration).SetEase(Ease.InBack);
        transform.DORotate(Vector3.forward * 180f, duration).SetEase(Ease.InBack);

        yield return new WaitForSeconds(duration);

        Destroy(gameObject);
    }

    public void UpdateEffect()
    {
        if (ballType == BallType.On)
        {
            universalEffect.SetActive(true);
        }

        if (ballType == BallType.Nuclear)
        {
            nuclearEffect.SetActive(true);
        }
    }
}
