/*
 * Places a UI element relative to one of nine anchors, so a layout authored at a baseline
 * resolution keeps its offset from that anchor on the real screen, and slides it on and off from
 * an edge. Init must run first to fill the shared static tables from Screen size, the chosen
 * baseline and Camera.main's frustum. Each element then computes its final, start and end
 * positions in Initialise, which waits for Start and then reports to the MasterController. The
 * AnimateOn and AnimateOff overloads hand those positions to the Animator for GUITexture, GUIText
 * or 3D objects.
 */
using System;
using UnityEngine;

public class ScreenElement : MonoBehaviour
{
 /// <summary>
 /// Ignore keeps the element's authored position as its final position instead of re-anchoring it.
 /// </summary>
 public enum AnchorEnum         { TopLeft, TopMiddle, TopRight, MiddleLeft, MiddleMiddle, MiddleRight, BottomLeft, BottomMiddle, BottomRight, Ignore }

 /// <summary>
 /// Picks the edge the element slides in from and out to. NearestXEdge picks left or right at
 /// animation time from the element's X.
 /// </summary>
 public enum AnimationTypeEnum  { Top, Bottom, Left, Right, NearestXEdge }
 
 public AnchorEnum Anchor = AnchorEnum.MiddleMiddle;

 public AnimationTypeEnum AnimationType = AnimationTypeEnum.Top;

 private const float SECONDS_TO_ANIMATE_IN = 0.25f;
 private const float SECONDS_TO_ANIMATE_OUT = 0.25f;
 /// <summary>
 /// Height of the horizontal plane whose intersection with the camera frustum gives the 3D anchor
 /// extents.
 /// </summary>
 private const float THREE_D_UI_Y = 20f;

 public float GetFinalX() { return m_Final.x; }
 public float GetFinalY() { return m_Final.y; }

 public float GetStartX() { return m_Start.x; }
 public float GetStartY() { return m_Start.y; }

 public float GetEndX() { return m_End.x; }
 public float GetEndY() { return m_End.y; }

 /// <summary>
 /// Shared by every element and filled by Init. The arrays are indexed by the int value of
 /// AnchorEnum or AnimationTypeEnum, so enum order must match the array slots.
 /// </summary>
 private static Vector2[] m_Anchors;
 private static Vector2[] m_AnimationTypeOffsets;

 private static Vector2[] m_BaselineAnchors;
 private static Vector2 m_ScreenSizeBaseline;

 private static Vector2[] m_3dAnchors;
 private static Vector2[] m_3dAnimationTypeOffsets;

 private static Vector2[] m_3dBaselineAnchors;

 /// <summary>
 /// Final is the resting position, Start is where AnimateOn begins and End is where AnimateOff
 /// finishes. They are X/Y pixels for GUI elements and world X/Z for 3D ones.
 /// </summary>
 private Vector2 m_Final;
 private Vector2 m_Start;
 private Vector2 m_End;

 private Vector2 m_AnchorOffset;

 private bool m_Started = false;

 private bool m_WasOn = true;

 /// <summary>
 /// Holds the controller from a deferred Initialise call so Start can finish the work, and is told
 /// when the element is initialised.
 /// </summary>
 private MasterController m_MasterController;

 /// <summary>
 /// Must run before any element initialises, since Initialise and the static getters read these
 /// tables. The 3D tables need Camera.main.
 /// </summary>
 public static void Init (MasterController.ResolutionEnum resolution)
 {
  m_Anchors = BuildAnchors(Screen.width, Screen.height);

  m_AnimationTypeOffsets = new Vector2[Enum.GetValues(typeof(AnimationTypeEnum)).Length];
  m_AnimationTypeOffsets[(int)AnimationTypeEnum.Top] = new Vector2(0f, Screen.height);
  m_AnimationTypeOffsets[(int)AnimationTypeEnum.Bottom] = new Vector2(0f, -Screen.height);
  m_AnimationTypeOffsets[(int)AnimationTypeEnum.Left] = new Vector2(-Screen.width, 0f);
  m_AnimationTypeOffsets[(int)AnimationTypeEnum.Right] = new Vector2(Screen.width, 0f);
  m_AnimationTypeOffsets[(int)AnimationTypeEnum.NearestXEdge] = new Vector2(0f, 0f);  // (depends on current position)

  m_ScreenSizeBaseline = MasterController.BASELINES[(int)resolution];
  m_BaselineAnchors = BuildAnchors(m_ScreenSizeBaseline.x, m_ScreenSizeBaseline.y);

  m_3dAnchors = Build3dAnchors();

  m_3dBaselineAnchors = Build3dAnchorsBaseline();

  // Full width and height of the visible 3D area, so a Top slide starts one view height above the
  // final position.
  float goRight = Mathf.Abs(m_3dAnchors[(int)AnchorEnum.TopRight].x - m_3dAnchors[(int)AnchorEnum.TopLeft].x);
  float goTop = Mathf.Abs(m_3dAnchors[(int)AnchorEnum.BottomLeft].y - m_3dAnchors[(int)AnchorEnum.TopLeft].y);

  m_3dAnimationTypeOffsets = new Vector2[Enum.GetValues(typeof(AnimationTypeEnum)).Length];
  m_3dAnimationTypeOffsets[(int)AnimationTypeEnum.Top] = new Vector2(0, goTop);
  m_3dAnimationTypeOffsets[(int)AnimationTypeEnum.Bottom] = new Vector2(0, -goTop);
  m_3dAnimationTypeOffsets[(int)AnimationTypeEnum.Left] = new Vector2(-goRight, 0);
  m_3dAnimationTypeOffsets[(int)AnimationTypeEnum.Right] = new Vector2(goRight, 0);
  m_3dAnimationTypeOffsets[(int)AnimationTypeEnum.NearestXEdge] = new Vector2(0f, 0f);  // (depends on current position)
 }

 private static Vector2[] Build3dAnchorsBaseline()
 {
  Vector2[] array = new Vector2[9];
  array[(int)AnchorEnum.TopLeft] = new Vector2(-47.22605f, 31.48401f);
  array[(int)AnchorEnum.TopMiddle] = new Vector2(0, 31.48401f);
  array[(int)AnchorEnum.TopRight] = new Vector2(47.22605f, 31.48401f);
  array[(int)AnchorEnum.MiddleLeft] = new Vector2(-47.22605f, 0);
  array[(int)AnchorEnum.MiddleMiddle] = new Vector2(0, 0);
  array[(int)AnchorEnum.MiddleRight] = new Vector2(47.22605f, 0);
  array[(int)AnchorEnum.BottomLeft] = new Vector2(-47.22605f, -31.48405f);
  array[(int)AnchorEnum.BottomMiddle] = new Vector2(0, -31.48405f);
  array[(int)AnchorEnum.BottomRight] = new Vector2(47.22605f, -31.48405f);
  return array;
 }

 /// <summary>
 /// Casts rays along the X and Z axes, from a point THREE_D_UI_Y above the origin, to the left,
 /// right, bottom and top frustum planes. The hit points give the world X or Z of each edge, with
 /// bottom and top mapped onto Z.
 /// </summary>
 private static Vector2[] Build3dAnchors()
 {
  // planes are ordered left, right, bottom, top, near, far
  Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

  float enter;

  Ray lineLeft = new Ray(new Vector3(0f, THREE_D_UI_Y, 0f), new Vector3(-1f, 0f, 0f));
  frustumPlanes[0].Raycast(lineLeft, out enter);
  float goLeft = lineLeft.GetPoint(enter).x;

  Ray lineRight = new Ray(new Vector3(0f, THREE_D_UI_Y, 0f), new Vector3(1f, 0f, 0f));
  frustumPlanes[1].Raycast(lineRight, out enter);
  float goRight = lineRight.GetPoint(enter).x;

  Ray lineBottom = new Ray(new Vector3(0f, THREE_D_UI_Y, 0f), new Vector3(0f, 0f, -1f));
  frustumPlanes[2].Raycast(lineBottom, out enter);
  float goBottom = lineBottom.GetPoint(enter).z;

  Ray lineTop = new Ray(new Vector3(0f, THREE_D_UI_Y, 0f), new Vector3(0f, 0f, 1f));
  frustumPlanes[3].Raycast(lineTop, out enter);
  float goTop = lineTop.GetPoint(enter).z;

  Vector2[] array = new Vector2[9];
  array[(int)AnchorEnum.TopLeft] = new Vector2(goLeft, goTop);
  array[(int)AnchorEnum.TopMiddle] = new Vector2(0, goTop);
  array[(int)AnchorEnum.TopRight] = new Vector2(goRight, goTop);
  array[(int)AnchorEnum.MiddleLeft] = new Vector2(goLeft, 0);
  array[(int)AnchorEnum.MiddleMiddle] = new Vector2(0, 0);
  array[(int)AnchorEnum.MiddleRight] = new Vector2(goRight, 0);
  array[(int)AnchorEnum.BottomLeft] = new Vector2(goLeft, goBottom);
  array[(int)AnchorEnum.BottomMiddle] = new Vector2(0, goBottom);
  array[(int)AnchorEnum.BottomRight] = new Vector2(goRight, goBottom);
  return array;
 }

 /// <summary>
 /// Builds pixel anchors with the origin at bottom left and Y increasing upwards.
 /// </summary>
 private static Vector2[] BuildAnchors (float width, float height)
 {
  Vector2[] array = new Vector2[9];
  array[(int)AnchorEnum.TopLeft] = new Vector2(0, height);
  array[(int)AnchorEnum.TopMiddle] = new Vector2(width/2, height);
  array[(int)AnchorEnum.TopRight] = new Vector2(width, height);
  array[(int)AnchorEnum.MiddleLeft] = new Vector2(0, height/2);
  array[(int)AnchorEnum.MiddleMiddle] = new Vector2(width/2, height/2);
  array[(int)AnchorEnum.MiddleRight] = new Vector2(width, height/2);
  array[(int)AnchorEnum.BottomLeft] = new Vector2(0, 0);
  array[(int)AnchorEnum.BottomMiddle] = new Vector2(width/2, 0);
  array[(int)AnchorEnum.BottomRight] = new Vector2(width, 0);
  return array;
 }

 public void Awake()
 {
 }

 /// <summary>
 /// Completes an Initialise that arrived before Start, so Initialise can be called either before or
 /// after Start.
 /// </summary>
 public void Start()
 {
  m_Started = true;

  if (m_MasterController != null)
   Initialise(m_MasterController);
 }

 public void SetFinal(float x, float y)
 {
  m_Final = new Vector2(x, y);
 }

 public void SetEnd(float x, float y)
 {
  m_End = new Vector2(x, y);
 }

 public void SetStart(float x, float y)
 {
  m_Start = new Vector2(x, y);
 }

 /// <summary>
 /// Example, a 2D element anchored TopRight with an 800x600 baseline, sitting at (700,500): its
 /// offset is (-100,-100). On a 1280x720 screen it ends at (1180,620), and a Top animation starts
 /// at (1180,1340).
 /// </summary>
 public void Initialise (MasterController masterController)
 {
  // Too early: remember the controller and let Start call back in.
  if (!m_Started)
  {
   m_MasterController = masterController;
   return;
  }

  bool is3d;

  Vector2 curPos = GetScreenElementPositionInBaseline(out is3d);

  // Ignore keeps the current position as final, so only the slide offset is applied.
  if (Anchor == AnchorEnum.Ignore)
  {
   m_Final = curPos;
   m_Start = m_Final + m_AnimationTypeOffsets[(int)AnimationType];
   m_End = m_Start;
  }
  else if (!is3d)
  {
   m_AnchorOffset = curPos - m_BaselineAnchors[(int)Anchor];
   m_Final = m_Anchors[(int)Anchor] + m_AnchorOffset;
   m_Start = m_Final + m_AnimationTypeOffsets[(int)AnimationType];
   m_End = m_Start;
  }
  else
  {
   m_AnchorOffset = curPos - m_3dBaselineAnchors[(int)Anchor];
   m_Final = m_3dAnchors[(int)Anchor] + m_AnchorOffset;
   m_Start = m_Final + m_3dAnimationTypeOffsets[(int)AnimationType];
   m_End = m_Start;

  }

  // Reached only after Start. A deferred element disabled before Start reports through OnDisable
  // instead.
  m_MasterController.ScreenElementInitialised();
 }

 /// <summary>
 /// Applies Initialise's baseline-to-screen anchor mapping to any 2D pixel position without
 /// touching an element. Get3dFinal does the same in world X/Z.
 /// </summary>
 public static Vector2 GetNon3dFinal(Vector2 pos, AnchorEnum anchor)
 {
  Vector2 anchorOffset = pos - m_BaselineAnchors[(int)anchor];
  return m_Anchors[(int)anchor] + anchorOffset;
 }

 public static Vector2 Get3dFinal(Vector2 pos, AnchorEnum anchor)
 {
  Vector2 anchorOffset = pos - m_3dBaselineAnchors[(int)anchor];
  return m_3dAnchors[(int)anchor] + anchorOffset;
 }

 /// <summary>
 /// Covers an element disabled while its Initialise is still waiting for Start, so the controller
 /// still receives ScreenElementInitialised for it.
 /// </summary>
 public void OnDisable()
 {
  if (m_MasterController != null && !m_Started)
   m_MasterController.ScreenElementInitialised();
 }

 /// <summary>
 /// A GUITexture is checked before a GUIText. Anything else is treated as 3D and read from its
 /// world X and Z.
 /// </summary>
 private Vector2 GetScreenElementPositionInBaseline (out bool is3d)
 {
  if (gameObject.guiTexture != null)
  {
   is3d = false;
   return new Vector2(gameObject.guiTexture.pixelInset.x, gameObject.guiTexture.pixelInset.y);
  }

  if (gameObject.guiText != null)
  {
   is3d = false;
   return new Vector2(gameObject.guiText.pixelOffset.x, gameObject.guiText.pixelOffset.y);
  }

  is3d = true;
  return new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
 }

 /// <summary>
 /// Speed in pixels/seconds given distance and times in seconds.
 /// </summary>
 private float Speed(float timeToTakeInSeconds, float startx, float starty, float endx, float endy)
 {
  Vector2 delta = new Vector2(endx - startx, endy - starty);
  // For example, 720 units over 0.25 seconds gives 2880 per second.
  return delta.magnitude / timeToTakeInSeconds;
 }

 /// <summary>
 /// NearestXEdge starts the slide one screen width beyond the half of the screen that the final X
 /// lies in. For example, a final X of 300 on a 1280-wide screen starts at -980.
 /// </summary>
 private void AnimateOnRefreshValues()
 {
  if (AnimationType == AnimationTypeEnum.NearestXEdge)
  {
   if (GetFinalX() < Screen.width / 2)
    m_Start = new Vector2(GetFinalX() - Screen.width, m_Start.y);
   else
    m_Start = new Vector2(GetFinalX() + Screen.width, m_Start.y);
  }
 }

 /// <summary>
 /// Chooses the exit side from the element's X at the moment it leaves, not from the stored final
 /// X.
 /// </summary>
 private void AnimateOffRefreshValues(float currentx)
 {
  if (AnimationType == AnimationTypeEnum.NearestXEdge)
  {
   if (currentx < Screen.width / 2)
    m_End = new Vector2(currentx - Screen.width, m_End.y);
   else
    m_End = new Vector2(currentx + Screen.width, m_End.y);
  }
 }

 /// <summary>
 /// Places the texture at Start, then the animator moves it to Final at a speed chosen so the trip
 /// takes SECONDS_TO_ANIMATE_IN.
 /// </summary>
 public void AnimateOn(Assets.Scripts.UI.Animator animator, GUITexture texture, Assets.Scripts.UI.Animator.OnComplete onComplete)
 {
  AnimateOnRefreshValues();

  if (m_WasOn)
   texture.enabled = true;

  Rect inset = texture.pixelInset;
  inset.x = GetStartX();
  inset.y = GetStartY();
  texture.pixelInset = inset;

  animator.Animate(texture, Speed(SECONDS_TO_ANIMATE_IN, GetStartX(), GetStartY(), GetFinalX(), GetFinalY()), 0f, GetFinalX(), GetFinalY(), onComplete, false);
 }

 public void AnimateOn(Assets.Scripts.UI.Animator animator, GUIText text)
 {
  AnimateOnRefreshValues();

  if (m_WasOn)
   text.enabled = true;

  Vector2 inset = text.pixelOffset;
  inset.x = GetStartX();
  inset.y = GetStartY();
  text.pixelOffset = inset;

  animator.Animate(text, Speed(SECONDS_TO_ANIMATE_IN, GetStartX(), GetStartY(), GetFinalX(), GetFinalY()), 0f, GetFinalX(), GetFinalY(), false);
 }

 public void AnimateOn (Assets.Scripts.UI.Animator animator, GameObject go)
 {
  AnimateOnRefreshValues();

  if (m_WasOn)
   go.SetActive(true);

  go.transform.position = new Vector3(GetStartX(), go.transform.position.y, GetStartY());

  animator.Animate(go, Speed(SECONDS_TO_ANIMATE_IN, GetStartX(), GetStartY(), GetFinalX(), GetFinalY()), 0f, GetFinalX(), GetFinalY(), false);
 }

 /// <summary>
 /// Records the current position as Final, so a later MoveToFinal returns the element there, then
 /// slides it to End over SECONDS_TO_ANIMATE_OUT.
 /// </summary>
 public void AnimateOff(Assets.Scripts.UI.Animator animator, GUITexture texture, Assets.Scripts.UI.Animator.OnComplete onComplete)
 {
  m_Final = new Vector2(texture.pixelInset.x, texture.pixelInset.y);

  AnimateOffRefreshValues(texture.pixelInset.x);

  animator.Animate(texture, Speed(SECONDS_TO_ANIMATE_OUT, GetEndX(), GetEndY(), texture.pixelInset.x, texture.pixelInset.y), 0f, GetEndX(), GetEndY(), onComplete, true);
 }

 public void AnimateOff(Assets.Scripts.UI.Animator animator, GUIText text)
 {
  m_Final = new Vector2(text.pixelOffset.x, text.pixelOffset.y);

  AnimateOffRefreshValues(text.pixelOffset.x);

  animator.Animate(text, Speed(SECONDS_TO_ANIMATE_OUT, GetEndX(), GetEndY(), text.pixelOffset.x, text.pixelOffset.y), 0f, GetEndX(), GetEndY(), true);
 }

 public void AnimateOff(Assets.Scripts.UI.Animator animator, GameObject go)
 {
  Vector3 pos = go.transform.position;
  m_Final = new Vector2(pos.x, pos.z);

  AnimateOffRefreshValues(pos.x);

  animator.Animate(go, Speed(SECONDS_TO_ANIMATE_OUT, GetEndX(), GetEndY(), pos.x, pos.z), 0f, GetEndX(), GetEndY(), true);
 }

 /// <summary>
 /// Only changes the flag; enabled state is left alone until the next AnimateOn.
 /// </summary>
 public void OnDisableRendering()
 {
  m_WasOn = false;
 }

 public void OnEnableRendering()
 {
  m_WasOn = true;
 }

 /// <summary>
 /// Copies layout and animation settings, but not m_Started, m_WasOn or the controller.
 /// </summary>
 public void Copy (ScreenElement screenElement)
 {
  m_Final = screenElement.m_Final;
  m_Start = screenElement.m_Start;
  m_End = screenElement.m_End;
  AnimationType = screenElement.AnimationType;
  Anchor = screenElement.Anchor;
  m_AnchorOffset = screenElement.m_AnchorOffset;
 }

 /// <summary>
 /// Snaps a GUITexture or GUIText to Final without animation, keeping the texture's size. 3D
 /// objects are not moved.
 /// </summary>
 public void MoveToFinal()
 {
  if (gameObject.guiTexture != null)
  {
   gameObject.guiTexture.pixelInset = new Rect(m_Final.x, m_Final.y, gameObject.guiTexture.pixelInset.width, gameObject.guiTexture.pixelInset.height);
  }
  else if (gameObject.guiText != null)
  {
   gameObject.guiText.pixelOffset = new Vector2(m_Final.x, m_Final.y);
  }
 }

}
