/*
 * Drives a loading screen. A slider shows progress, and a row of body elements fades in one by one
 * as the progress fraction enters each segment. Per-element runtime flags ensure that each appear
 * or disappear tween starts only once, however often SetProgress is called. The label shows a
 * fixed prefix followed by a supplied suffix.
 */
using System;
using UIService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Game
{
    [Serializable]
    public class LoaderBodyElement
    {
        public Image FadeImage;
        public Image AppearImage;

        [NonSerialized]
        public bool IsAnimatedAppear;
        [NonSerialized] 
        public bool IsAnimatedDisAppear;
    }

    public class UILoaderWindow : UISimpleWindow
    {
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private TextMeshProUGUI additionalProgressLabel;
        [SerializeField]
        private float maxValue = 1f;
        [SerializeField]
        private LoaderBodyElement[] elements;
        [SerializeField]
        private float duration;
        [SerializeField]
        private DG.Tweening.Ease ease;

        public void SetProgress(float value)
        {
            // Clamping first keeps the fraction passed to the slider and to the segment lookup
            // within 0 to 1.
            value = Mathf.Clamp(value, 0, maxValue);
            slider.value = value / maxValue;

            int count = elements.Length;
            // Segment is taken from the fraction, so it lines up with the slider.
            int currentSegment = GetCurrentSegment(value / maxValue, count);
            
            for (int i = 0; i < count; i++)
            {
                var element = elements[i];

                // With 4 elements and a fraction of 0.6, segment 2 fades in, and elements 0 and 1
                // fade out if they had appeared.
                if (currentSegment == i)
                {
                    if (!element.IsAnimatedAppear)
                    {
                        element.IsAnimatedAppear = true;
                        DG.Tweening.DOTweenModuleUI.DOColor(element.FadeImage, Color.white, duration).SetEase(ease);
                        
                        if(element.AppearImage != null)
                            DG.Tweening.DOTweenModuleUI.DOColor(element.AppearImage, Color.white, duration).SetEase(ease);
                    }
                }
                else
                {
                    // Elements past the current segment are left untouched. At full progress the
                    // segment equals the count, so every element that has appeared fades out.
                    if (currentSegment > i)
                    {
                        if (element.IsAnimatedAppear && !element.IsAnimatedDisAppear)
                        {
                            element.IsAnimatedDisAppear = true;

                            if(element.FadeImage != null)
                                DG.Tweening.DOTweenModuleUI.DOColor(element.FadeImage, Color.clear, duration).SetEase(ease);
                        }
                    }
                }
            }
        }

        public void SetAdditionalProgress(string label)
        {
            additionalProgressLabel.text = $"LOADING..." + label;
        }

        private int GetCurrentSegment(float progress, int count)
        {
            if (count <= 0)
                return 0;
            
            if (progress <= 0.0f)
                return 0;
            
            if (progress >= 1.0f)
                return count;

            // For progress strictly between 0 and 1, this gives 0 to count minus 1. Progress of
            // 1.0 or more returns count, which matches no element index.
            return Mathf.FloorToInt(progress * count);
        }
    }
}
