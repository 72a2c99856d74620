/*
 * Every frame, and also in the editor, places a knob on a circle of radius circleRadius according
 * to the slider's value. The knob is turned to match its position.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SliderKnob : MonoBehaviour
{
    [SerializeField] private RectTransform knob;
    [SerializeField] private Slider slider;
    [SerializeField] private float circleRadius = 42;
    [SerializeField] private float rotationRadius = 360;

    void Update()
    {
        CircleChange(slider.value);
    }



     void CircleChange(float sliderValue)
    {
        float zeroPercentage = 1 - (sliderValue / slider.maxValue);
        // A value of 0 gives 0 + 1 × 360 = 360 degrees, the maximum gives 1 + 0 = 1 degree, and
        // half the maximum gives 0.5 + 180 = 180.5 degrees.
        float rotationAngle = (sliderValue / slider.maxValue + zeroPercentage * rotationRadius);

        float radiansRotation = rotationAngle * Mathf.Deg2Rad;

        float x = Mathf.Cos(radiansRotation) * circleRadius;
        float y = Mathf.Sin(radiansRotation) * circleRadius;

        knob.localPosition = new Vector3(x, y, 0);

        float knobAngle = rotationAngle - 90;
        knob.localRotation = Quaternion.Euler(0, 0, knobAngle);
   }
}
