using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Assertions;
using CustomExtensions;

/// <summary>
/// Control the speech bubbles that appear behind people's heads
/// Can either be manually updated or automatic, will play a nice open close animation
/// </summary>
[ExecuteInEditMode]
public class SpeechBubble : MonoBehaviour
{
    #region Public Vars
    public Animation bubbleAnimation;
    public AnimationClip bubbleOpen;
    public AnimationClip bubbleIdle;
    public AnimationClip bubbleClose;
    public GameObject spriteRoot;
    public Transform bubbleRoot;
    public Color bubbleColor;
    public float width;
    public float height;
    public Transform arrowPivotRoot;
    public Transform arrowPivot;
    public Transform originPoint;
    public Entity entity;
    public bool manualUpdate = false;
    #endregion

    #region Private Vars
    private bool _bubbleClosing = false;
    private bool _speechBubbleEnabled = false;
    #endregion

    #region Unity Functions
    public void Start()
    {
        // In manual mode the owner must call Initialize and UpdateBubble itself.
        if (!manualUpdate)
        {
            Initialize();
        }
    }

    public void Initialize()
    {
        //Get all the sprites
        tk2dSprite[] sprites = bubbleRoot.GetComponentsInChildren<tk2dSprite>();
        foreach (tk2dSprite sprite in sprites)
        {
            //Set the color of all the sprites
            sprite.color = bubbleColor;
        }
    }

    public void Update()
    {
        // In the editor only the size outline is drawn. The bubble isn't animated.
        if (!Application.isPlaying)
        {
            DrawBounds();
        }
        else if (!manualUpdate)
        {
            UpdateBubble();
        }
    }

    public void UpdateBubble()
    {
        if (spriteRoot)
        {
            if (manualUpdate || entity.trackableObject.isOnscreen)
            {
                //We're on screen, open it up
                if (!_speechBubbleEnabled)
                {
                    _speechBubbleEnabled = true;
                    _bubbleClosing = false;
                    if (bubbleAnimation)
                    {
                        // The open clip hands off to the idle clip through OnOpenComplete. Without
                        // an Animation, the sprite root is toggled directly.
                        bubbleAnimation.PlayWithCallback(bubbleOpen, OnOpenComplete);
                    }
                    else
                    {
                        spriteRoot.SetActive(true);
                    }
                }

                //Rotate the bubble so it's arrow is pointing towards the origin
                ShiftArrowPivot();
            }
            else
            {
                if (_speechBubbleEnabled && !_bubbleClosing)
                {
                    //Close the bubble up
                    if (bubbleAnimation)
                    {
                        // Closing is set before the coroutine starts so that CloseBubble can
                        // detect a reopen.
                        _bubbleClosing = true;
                        bubbleAnimation.Play(bubbleClose.GetCachedName());
                        StartCoroutine(CloseBubble());
                    }
                    else
                    {
                        spriteRoot.SetActive(false);
                        _speechBubbleEnabled = false;
                    }
                }
            }
        }
    }

    public void OnOpenComplete(AnimationClip clip)
    {
        //Just finished opening, if we should still be opened, play the idle animation
        if(!_bubbleClosing && _speechBubbleEnabled)
        {
            bubbleAnimation.Play(bubbleIdle.GetCachedName());
        }
    }

    public IEnumerator CloseBubble()
    {
        //Wait until the animation is finished or we're trying to open the animation again
        while (bubbleAnimation.isPlaying)
        {
            // A reopen clears the closing flag, which ends this coroutine without disabling the
            // bubble.
            if (!_bubbleClosing)
            {
                yield break;
            }
            yield return null;
        }
        _bubbleClosing = false;

        //Closed the bubble, disable the bubble
        _speechBubbleEnabled = false;
    }

    public void ShiftArrowPivot()
    {
        if(originPoint)
        {
            Vector3 delta = originPoint.position - transform.position;
            // The arrow faces the origin point and keeps world up as its up.
            arrowPivot.rotation = Quaternion.LookRotation(delta, Vector3.up);
        }

        
        // Half the straight part of the long edge. For example, width 4 and height 2 give 1, so
        // the arrow slides at most 1 either side of centre.
        float internalEdgeWidth = (width - height) * 0.5f;
        float internalArrowAngle = Mathf.Atan2(arrowPivot.forward.z, arrowPivot.forward.x) * Mathf.Rad2Deg;
        //Apply the offset (rotated clockwise) and get the angle that we want, the angle we have is already rotated clockwise
        float upAngle = Mathf.Atan2(spriteRoot.transform.up.z, spriteRoot.transform.up.x) * Mathf.Rad2Deg;
        Vector3 invertedRight = -spriteRoot.transform.up;
        float rightAngle = Mathf.Atan2(invertedRight.z, invertedRight.x) * Mathf.Rad2Deg;
        float dUp = Mathf.DeltaAngle(internalArrowAngle, upAngle);
        float dRight = Mathf.DeltaAngle(rightAngle, internalArrowAngle);
        // Keeps whichever of the two angle differences is smaller in size.
        float signedAngle = Mathf.Abs(dUp) < Mathf.Abs(dRight) ? dUp : dRight;

        //Go the internal edge length in the proper direction (towards the arrow hopefully)
        float offset = internalEdgeWidth * Mathf.Sin(signedAngle * Mathf.Deg2Rad);
        //Use the inverse scale so this isn't offset by a scaled sprite
        if(spriteRoot.transform.localScale.x > 0)
        {
            arrowPivot.localPosition = new Vector3(offset / spriteRoot.transform.localScale.x, 0, 0);
        } else
        {
            arrowPivot.localPosition = Vector3.zero;
        }
    }

    public void DrawBounds()
    {
        // The outline lies on the XZ plane, with width along x and height along z, both scaled.
        var realWidth = width * transform.lossyScale.x;
        var realHeight = height * transform.lossyScale.z;
        var bounds = new Bounds(transform.position, new Vector3(realWidth, 0, realHeight));

        DebugDrawHelpers.DebugDrawBounds(bounds, Color.gray);
    }

    public void OnDestroy()
    {
        // Nothing is returned to the pool in edit mode or while quitting.
        if (!Application.isPlaying || ApplicationStatusManager.ApplicationHasQuit)
        {
            return;
        }

        // The sprite root is released through the pool along with this bubble.
        gameObject.DestroyPooled(spriteRoot);
    }
    #endregion
}
