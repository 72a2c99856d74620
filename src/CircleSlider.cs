/*
 * Drives a radial indicator by picking one sprite from an ordered array according to a value that
 * eases toward a target. Show activates it and aims the value at 1, Set recomputes the target from
 * remaining over total time, and Update moves the value and refreshes the sprite only while
 * active. Hide deactivates it and destroys the object unless a subclass's OnHide returns true.
 * Resetting lastSpriteIndex to -1 forces the next refresh to reassign the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleSlider : MonoBehaviour
{
	public Sprite[]	sliderSprites;
	public Image	sliderImage;

	[SerializeField]
	public Image	icon;

	protected bool	isActive;

	protected float	currentValue;
	protected float	targetValue;
	protected float remainTime;
	private int	lastSpriteIndex = -1;

	protected virtual void Update()
	{
		if (!isActive)
		{
			// While inactive, the countdown keeps running but the value and sprite are frozen.
			remainTime -= Time.deltaTime;
			return;
		}

		UpdateCurrentValue();
		UpdateSliderDisplay();
	}

	public virtual void UpdateSliderDisplay()
	{
		if (sliderSprites == null || sliderSprites.Length == 0 || sliderImage == null)
			return;

		// Higher values pick lower indexes; with 5 sprites and value 0.6, (1 - 0.6) * 4 = 1.6
		// floors to index 1, value 1 gives index 0 and value 0 gives index 4.
		int spriteIndex = Mathf.FloorToInt((1f - Mathf.Clamp01(currentValue)) * (sliderSprites.Length - 1));
		spriteIndex = Mathf.Clamp(spriteIndex, 0, sliderSprites.Length - 1);

		if (spriteIndex == lastSpriteIndex)
			return;

		lastSpriteIndex = spriteIndex;

		Sprite newSprite = sliderSprites[spriteIndex];

		if (newSprite == null)
		{
			Debug.LogError($"Slider sprite at index {spriteIndex} is null!");
			return;
		}

		sliderImage.sprite = newSprite;
	}

	public virtual void UpdateCurrentValue()
	{
		// The value changes by at most one unit per second.
		currentValue = Mathf.MoveTowards(currentValue, targetValue, Time.deltaTime);
	}

	public void Show(Sprite iconSprite, float duration)
	{
		isActive = true;
		targetValue = 1f;
		remainTime = duration;
		lastSpriteIndex = -1;

		OnShow(iconSprite, duration);

		if (icon != null)
        {
			icon.sprite = iconSprite;
			if (iconSprite == null)
				Debug.Log("Set missing sprite to " + gameObject.name + " circle slider.");
        }
    }

	public void Hide()
	{
		isActive = false;

		// An override returning true keeps the object alive after hiding.
		if (!OnHide())
			Destroy(gameObject);
	}

	public void Set(float totalDuration, float remainingTime)
	{
		if (totalDuration <= 0)
		{
			targetValue = 0f;
		}
		else
		{
			// For example, total 10 and remaining 4 give a target of 0.4.
			targetValue = Mathf.Clamp01(remainingTime / totalDuration);
		}

		remainTime = remainingTime;
		lastSpriteIndex = -1;
	}

	// Ствойство для проверки, активен ли слайдер
	public virtual bool Activated => isActive;

	// Копирование ссылок на ресурсы из другого слайдера
	public virtual void CopyReferencesFrom(CircleSlider other)
	{
		sliderSprites = other.sliderSprites;
		sliderImage = other.sliderImage;
		icon = other.icon;
	}

	protected virtual bool OnHide()
	{
		return false;
	}

	protected virtual void OnShow(Sprite iconSprite, float showTime)
	{

	}
}
