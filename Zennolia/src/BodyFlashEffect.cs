/*
 * Flashes an entity's status colors through the body's animation sequencer. EnableFlash stops any
 * running coroutine and, on a state change, starts a ramp between the saved colors and the flash
 * colors. A ramp into the flash then chains LoopFlash, which pulses between two colors until the
 * flash is disabled or a timeout runs out. Start must run first to record the colors that a ramp
 * back restores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BodyFlashEffect : MonoBehaviour
{
   private bool _isActive;
   private float _activatedTime;
   private float _timeoutTime;

   private const float _FlashRampTime = 0.2f;
   private const float _FlashLoopTime = 1.0f;

   /// <summary>
   /// Holds whichever enumerator is running now, so EnableFlash can stop it.
   /// </summary>
   private IEnumerator _currentCoroutine;

   private BodyAnimationSequencer _animationSequencer;
   private Renderer               _bodyRenderer;

   private Color _oldStatusColor;
   private Color _oldStatusOutlineColor;
   private Color _flashColor1;
   private Color _flashColor2;
   private Color _flashOutlineColor;

   public void Start()
   {
      BodyModule bodyModule = GetComponent<BodyModule>();
      if (bodyModule != null) {
         foreach (var bodyAnimSequencer in bodyModule.GetSockets(Socket.InputType.BodyAnimationSequencer)) {
            _animationSequencer = bodyAnimSequencer.GetComponent<BodyAnimationSequencer>();
            // Only the first sequencer socket is used; its current colors are kept so disabling
            // can ramp back to them.
            _oldStatusColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusColor");
            _oldStatusOutlineColor = _animationSequencer.GetActiveTextureSetStateColorProperty("StatusOutlineColor");
            break;
         }

         _bodyRenderer = bodyModule.model.GetComponentInChildren<Renderer>();
      }
   }

   public void EnableFlash(bool enabled, Color flashColor1, Color flashColor2, Color outlineColor, float timeout = 0f)
   {
      _timeoutTime = timeout;
      _flashColor1 = flashColor1;
      _flashColor2 = flashColor2;
      _flashOutlineColor = outlineColor;

      // Stopping first keeps two coroutines from writing colors at the same time.
      if (_currentCoroutine != null) {
         StopCoroutine(_currentCoroutine);
      }

      if (!_isActive && enabled) {
         _currentCoroutine = RampUpFlash(_oldStatusColor, _flashColor1, _oldStatusOutlineColor, _flashOutlineColor,
            LoopFlash());
         _isActive = true;
      }
      else if (_isActive && !enabled) {
         _currentCoroutine = RampUpFlash(_flashColor1, _oldStatusColor, _flashOutlineColor, _oldStatusOutlineColor);
         _isActive = false;
      }

      // If the state did not change, _currentCoroutine still holds its earlier enumerator and is
      // started again; LoopFlash reads colors and timeout from the fields each frame, so it uses
      // the new values.
      if (_currentCoroutine != null) {
         StartCoroutine(_currentCoroutine);
      }
   }

   private IEnumerator RampUpFlash(Color startColor, Color endColor, Color startOutlineColor, Color endOutlineColor,
       IEnumerator transitionCoroutine = null)
   {
      float colorLerpValue = 0f;
      while (colorLerpValue <= 1f) {
         // Takes about 0.2 seconds at any frame rate; the last step overshoots 1, which Color.Lerp
         // clamps.
         colorLerpValue += (Time.deltaTime / _FlashRampTime);
         if (_animationSequencer) {
            Color newColor = Color.Lerp(startColor, endColor, colorLerpValue);
            Color newOutlineColor = Color.Lerp(startOutlineColor, endOutlineColor, colorLerpValue);
            SetBodyMaterialColor(newColor, newOutlineColor);
         }

         yield return null;
      }

      // Pointing _currentCoroutine at the next stage lets a later EnableFlash stop the loop rather
      // than the finished ramp.
      _currentCoroutine = transitionCoroutine;

      if (_currentCoroutine != null) {
         yield return StartCoroutine(_currentCoroutine);
      }
   }

   private IEnumerator LoopFlash()
   {
      float colorLerpValue = 0f;
      // After disabling, pulsing continues only while a positive timeout has not elapsed since
      // _activatedTime.
      while (_isActive || (_timeoutTime > 0 && (Time.time - _activatedTime) < _timeoutTime)) {
         if (colorLerpValue >= 1f) {
            colorLerpValue = 0f;
         }

         // Wraps about once per second; the manager's curve shapes the 0..1 value into the blend
         // between the two flash colors.
         colorLerpValue += (Time.deltaTime / _FlashLoopTime);
         float colorCurveLerpValue = Singleton<CurvesManager>.Instance._bodyFlashColorCurve.Evaluate(colorLerpValue);
         Color currentColor = Color.Lerp(_flashColor1, _flashColor2, colorCurveLerpValue);
         SetBodyMaterialColor(currentColor, _flashOutlineColor);
         yield return null;
      }

      _currentCoroutine = null;
   }

   private void SetBodyMaterialColor(Color color, Color outlineColor)
   {
      // The sequencer is looked up again on each call, from the first matching socket; without a
      // BodyModule nothing is set.
      BodyModule bodyModule = GetComponent<BodyModule>();
      if (bodyModule != null) {
         foreach (var bodyAnimSequencer in bodyModule.GetSockets(Socket.InputType.BodyAnimationSequencer)) {
            _animationSequencer = bodyAnimSequencer.GetComponent<BodyAnimationSequencer>();
            break;
         }
         
         if (_animationSequencer) {
            _animationSequencer.SetActiveTextureSetStateColorProperty("StatusColor", color, 0f);
            _animationSequencer.SetActiveTextureSetStateColorProperty("StatusOutlineColor", outlineColor, 0f);
         }
      }
   }
}
