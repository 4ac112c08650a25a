/*
 * Places and moves the main camera between app sections and shows a timed "game canceled" overlay.
 * Init must run once first: it registers the static Instance, finds the scene objects, and sets
 * the camera's viewport and depth Z. MoveTo relies on that Instance and Z to tween the camera and
 * background together toward a section, and it returns the tween so callers can chain on it.
 * ShowCanceledGame builds a fade-in, hold, fade-out sequence that ends in
 * DeactivateGameCanceledOverlay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using services;
using services.flow;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace controls
{
    public class MainCameraController : MonoBehaviour
    {
        public static MainCameraController Instance;

        private Dictionary<services.AppPlace, Transform> positions = new Dictionary<AppPlace, Transform>();
        
        public static float MOVEMENT_DURATION = 0.4f;
        
        
        private Camera mainCamera;
        public Transform CameraUI { get; private set; }
        public Transform CameraPopupsUI { get; private set; }
        public Transform Scaffold { get; private set; }
        private Image background;
        private Transform GameCanceled;
        private float currentCameraRatio;
        
        private static float TotalWidth => RoomFlowInitializer.ScreenWidth * 5;
        

        // This is so the total movement of background becomes 5 rooms wide even including arena seperator box
        private static float BackgroundTotalWidth => TotalWidth - (Instance.background.preferredWidth * Instance.background.transform.localScale.x/100f);

        // Movement of camera should only be divided by 4 (desins: 5 screens wide + containing separator means room but a camera sees 1 arena which is 4x in width)
        private static float CameraTotalWidth => RoomFlowInitializer.ScreenWidth * 4;


        /// <summary>
        /// Camera depth set once by Init and reused by every MoveTo, so moves between sections
        /// never change the distance.
        /// </summary>
        public static float Z { get; private set; }
        
        public void Init()
        {
            // A second Init throws, because Instance is only ever assigned here.
            if (Instance != null) {
                throw new Exception("Multiple MainCameraController aren't allowed");
            }

            Instance = this;
            
            Instance.mainCamera = Camera.main;
            CameraUI = GameObject.Find("CameraUI").transform;
            Scaffold = GameObject.Find("Scaffold").transform;
            GameCanceled = GameObject.Find("GameCanceled").transform;
            GameCanceled.gameObject.SetActive(false);
            CameraPopupsUI = GameObject.Find("CameraPopupsUI").transform;
            background = Scaffold.Find("ScaffoldCanvas/Background").GetComponent<Image>();
            mainCamera.GetComponent<Animation>().enabled = false;
            float offsetUpY;

            if (SuperThinHeightPatch.IsThinRatio())  {

                Rect safeArea = SuperThinHeightPatch.SafeArea;
                
                // Converts the safe area from pixels into the 0–1 viewport fractions that
                // Camera.rect expects.
                mainCamera.rect = new Rect(
                    safeArea.xMin / Screen.width, 
                    safeArea.yMin / Screen.height,
                    safeArea.width / Screen.width, 
                    safeArea.height / Screen.height);

                Vector2 size = SuperThinHeightPatch.GetFullScreenSize();

                float aspectRatio = (size.x/size.y);
                // Tangent of half the vertical field of view, in radians (0.0174532924 is π/180).
                float fovRad = Mathf.Tan((0.0174532924f * Camera.main.fieldOfView / 2));
                float screenWidth = 10.8f; // So we fit every thin device width aspect ratio to the specific ratio
                // Distance at which the visible width is exactly 10.8 units: half width 5.4 =
                // distance × tan × aspect. For example, with aspect 0.45 and a 60° FOV, 5.4 / 0.45
                // / 0.577 ≈ 20.8, so Z ≈ -20.8.
                float widthAspectRatio = (screenWidth / 2) / aspectRatio / fovRad;
                Z = -widthAspectRatio;

                // Half the extra height beyond WANTED_SIZE, divided by 100. An excess of 200 gives
                // an upward shift of 1.
                offsetUpY = (size.y - SuperThinHeightPatch.WANTED_SIZE.y) / 100.0f / 2.0f;
            }
            else {
                Z = -20.5f;
                offsetUpY = 0;
            }
           
            mainCamera.transform.position = new Vector3(0, offsetUpY, Z);
        }
        
        
        public static Tween MoveTo(AppPlace place, bool animation = true)
        {
            // Callers must handle a null return here, unlike the empty-section case below.
            if (Instance == null)
            {
                Debug.LogError("Trying to move camera before instance awake");
                return null;
            }
            
            Instance.GetComponent<Animation>().enabled = false;
            Tween tween;
            var section = AppManager.Instance.flow.GetSection(place);
            if (section != null) {
                Vector3 pos = section.transform.position;
                // Keeps the fixed depth so only x and y follow the section.
                pos.z = Z;
                float time = animation ? MOVEMENT_DURATION : 0;
                float cameraRatio = pos.x / CameraTotalWidth;
                float backgroundOffsetX = BackgroundTotalWidth * cameraRatio;
                backgroundOffsetX = pos.x;


                // Kills any move still running on this controller without completing it, so the
                // new move starts from the current position.
                DOTween.Kill(Instance, false);
                var sequence = DOTween.Sequence().SetTarget(Instance);
                tween = sequence;
                // Both tweens are inserted at time 0, so the camera and the background move in
                // parallel with the same ease and duration.
                sequence.Insert(0, Instance.mainCamera.transform.DOMove(pos, time).SetEase(Ease.InOutQuad));
                sequence.Insert(0, Instance.background.transform.DOMoveX(backgroundOffsetX, time).SetEase(Ease.InOutQuad));
                Instance.currentCameraRatio = cameraRatio;
            } else  {
                // A zero-delay call, so callers always get a Tween to chain on even when the place
                // has no section.
                tween = DOVirtual.DelayedCall(0, () => {});
            }
            return tween;
        }
        
        public void DeactivateGameCanceledOverlay()
        {
            if (GameCanceled != null)
                GameCanceled.gameObject.SetActive(false);
            
            Debug.Log("DeactivateGameCanceledOverlay");
        }

        public Sequence ShowCanceledGame(bool opponentLeft = false)
        { 
            Debug.Log("Showing game canceled overlay");
            const float doFadeTime = 0.4f;
            var seq = DOTween.Sequence();
            CanvasGroup cg = GameCanceled.GetComponent<CanvasGroup>();

            // The containers are switched before the CanvasGroup check, so they change even when
            // no fade is played.
            GameCanceled.Find("GameCanceledContainer").gameObject.SetActive(!opponentLeft);
            GameCanceled.Find("OpponentLeftContainer").gameObject.SetActive(opponentLeft);

            if (cg == null)
                return seq;
            // Moves the overlay to the last sibling so it draws above its siblings.
            cg.transform.SetAsLastSibling();
            // Runs at time 0 to show the overlay at alpha 0 before the fade-in begins.
            seq.InsertCallback(0, () =>
            {
                if (cg != null && cg.gameObject != null)
                {
                    cg.gameObject.SetActive(true);
                    cg.alpha = 0;
                }
            });
            // Total length is 0.4 s fade-in, 2.5 s hold and 0.4 s fade-out, 3.3 s in all, before
            // the overlay is deactivated.
            seq.Append(cg.DOFade(1, doFadeTime));
            seq.AppendInterval(2.5f);
            seq.Append(cg.DOFade(0, doFadeTime));
            seq.AppendCallback(() =>
            {
                DeactivateGameCanceledOverlay();
            });

            seq.SetId("ShowGameCanceled");
            return seq;
        }
    }
}
