/*
 * Plays the prologue cutscene as a frame-driven state machine: each Update runs the handler for
 * the current State. The handlers disable sleep, load the "prologue" asset bundle asynchronously,
 * play the cutscene, fade out and unload, then return to State.None. The cutscene runs as
 * coroutines on EventManager.scenario, started once from ProcMain. Prologue_coroutine plays four
 * animated cuts plus one text-only card, rebuilding the shared sprite fields for each cut, while
 * separate Cut*_Mes_coroutine routines fade captions on the single message control in parallel.
 * The state stays Main until Prologue_coroutine switches it to Leave, and Term can cut the
 * sequence short at any point.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;

namespace Pelrania
{
    public class PrologueScene
    {
        /// <summary>
        /// Set when Setup first runs and cleared at the end of Prologue_coroutine; it makes
        /// ProcMain start the coroutine only once while the state stays Main, and tells Term
        /// whether coroutines may still be running.
        /// </summary>
        private bool isStarted_Prologue_coroutine_;

        /// <summary>
        /// Caption control created in Setup and shared by every Cut*_Mes_coroutine and the
        /// text-only card; Term deletes it.
        /// </summary>
        private UIMessageCtrl msgCtrl_;

        /// <summary>
        /// Uniform scale for each cut's root sprite, computed once in Setup from the camera screen
        /// width.
        /// </summary>
        private Vector3 spriteScale_;

        /// <summary>
        /// Root animation of the current cut; its end decides when the cut finishes, and the layer
        /// sprites are attached under game objects found inside it.
        /// </summary>
        private Sprite sp_main_;

        /// <summary>
        /// Per-cut layer sprites, recreated for every cut; wall loads its own file and the others
        /// are clones of it, and fields a cut does not use stay null.
        /// </summary>
        private Sprite sp_wall_;
        private Sprite sp_cloud_;
        private Sprite sp_eff_;
        private Sprite sp_feather_;

        /// <summary>
        /// Current phase; None means idle and makes IsBusy false.
        /// </summary>
        private State state_;
        /// <summary>
        /// Sub-step within a phase, used by ProcLoadData and ProcLeave to run one-time work before
        /// waiting.
        /// </summary>
        private int step_;
        /// <summary>
        /// Frames spent in the current state or step; ChangeState and ChangeStep reset it.
        /// </summary>
        private int stepCount_;

        public PrologueScene()
        {
        }

        /// <summary>
        /// Called every frame by the owner; progress between states comes from here, from the
        /// bundle-load callback, or from Prologue_coroutine.
        /// </summary>
        public void Update()
        {
            ProcState();
            SetupDisp();
        }

        /// <summary>
        /// Leaves the scene idle with BGM started; Start must be called afterwards to begin the
        /// sequence.
        /// </summary>
        public void Init()
        {
            ChangeState(State.None);

            SetUIEnable(false);
            SetDisp(false);
            SetOperate(false);

            PlayBGM(true);
        }

        /// <summary>
        /// Each resource is null-checked, so this works before Setup has run or after the coroutine
        /// has released its sprites. Coroutines are stopped before sprites are destroyed, since a
        /// running cut loop would otherwise tick fields set to null here.
        /// </summary>
        public void Term()
        {
            PlayBGM(false);

            // 演出途中終了(呼ばれる可能性はほぼないが念のため)
            if (isStarted_Prologue_coroutine_)
            {
                // Stops every coroutine on the scenario object, which includes the caption and
                // slide coroutines this class started.
                EventManager.scenario.StopAllCoroutines();
            }

            if (msgCtrl_ != null)
            {
                msgCtrl_.SetPitch(Vector2.zero);
                UIMng.GetInstance().DeleteControl(msgCtrl_);
                msgCtrl_ = null;
            }

            if (sp_feather_ != null)
            {
                sp_feather_.PreDestroy();
                sp_feather_ = null;
            }

            if (sp_eff_ != null)
            {
                sp_eff_.PreDestroy();
                sp_eff_ = null;
            }

            if (sp_cloud_ != null)
            {
                sp_cloud_.PreDestroy();
                sp_cloud_ = null;
            }

            if (sp_wall_ != null)
            {
                sp_wall_.PreDestroy();
                sp_wall_ = null;
            }

            if (sp_main_ != null)
            {
                sp_main_.PreDestroy();
                sp_main_ = null;
            }

            // Unloads the bundle, re-enables sleep and leaves the state at None.
            End();
        }

        public void SetUIEnable(bool isUIEnable)
        {
        }

        public void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        public void SetDisp(bool isDisp, bool isImmediately)
        {
        }

        public void SetOperate(bool isOperate)
        {
        }

        private void SetupDisp()
        {
        }

        /// <summary>
        /// True from Start until the state returns to None; PrologueSeqObj uses this to know when
        /// to move on.
        /// </summary>
        public bool IsBusy()
        {
            return state_ != State.None;
        }

        public void Start()
        {
            ChangeState(State.Start);
        }

        public void End()
        {
            ProcUnload();
            ProcEnd();

            ChangeState(State.None);
        }

        public void PlayBGM(bool isPlay)
        {
            // The BGM_OFF option overrides isPlay, so with it set even PlayBGM(true) only stops
            // the track.
            isPlay = isPlay && !GameSave.GetOption("BGM_OFF");

            if (isPlay)
            {
                SoundManager.Play("SD_BGM07b").Loop().Volume(0.5f);
            }
            else
            {
                SoundManager.Stop("SD_BGM07b");
            }
        }

        private void ChangeState(State state)
        {
            state_ = state;
            step_ = 0;
            stepCount_ = 0;
        }

        private void ChangeStep(int step)
        {
            step_ = step;
            stepCount_ = 0;
        }

        private void ProcState()
        {
            // Runs at most one handler per frame; None has no case, so an idle scene does nothing.
            // The increment follows the handler, so a change made this frame leaves stepCount_ at
            // 1.
            switch ((State)state_)
            {
            case State.Start: ProcStart(); break;
            case State.Load: ProcLoad(); break;
            case State.LoadData: ProcLoadData(); break;
            case State.Enter: ProcEnter(); break;
            case State.Main: ProcMain(); break;
            case State.Leave: ProcLeave(); break;
            case State.Unload: ProcUnload(); break;
            case State.End: ProcEnd(); break;
            }
            stepCount_++;
        }

        private void ProcStart()
        {
            // Sleep stays off for the whole cutscene until ProcEnd turns it back on; the fade
            // ratio starts at -1, the value the cuts fade away from with StartFade(0, ...) and
            // back to with StartFade(-1, ...).
            Sleep.Disable();

            FadeMng.GetInstance().SetFadeRatio(-1);

            ChangeState(State.Load);
        }
        
        private void ProcLoad()
        {
            GameMain.UnloadUnusedAssets();
            ChangeState(State.LoadData);
        }
        
        private void ProcLoadData()
        {
            switch (step_)
            {
            case 0:
                // ChangeStep comes before the load call so that a callback invoked at once still
                // wins, with ChangeState(Enter) running last; otherwise later frames idle in step
                // 1 until the callback fires.
                ChangeStep(1);
                DataLoader.LoadAssetBundleIntoMemory("prologue", () =>
                {
                    ChangeState(State.Enter);
                });
                break;

            case 1:
                break;
            }
        }
        
        private void ProcEnter()
        {
            ChangeState(State.Main);
        }
        
        private void ProcMain()
        {
            // Setup returns true only on its first call, so the coroutine starts once and later
            // frames in Main do nothing until the coroutine changes the state to Leave.
            if (Setup())
            {
                EventManager.scenario.StartCoroutine(Prologue_coroutine());
            }
        }

        private bool Setup()
        {
            if (isStarted_Prologue_coroutine_)
            {
                return false;
            }
            isStarted_Prologue_coroutine_ = true;

            // Example: a 1328-wide camera screen gives ratio 2.0, so the cut sprites are drawn at
            // twice their size.
            float ratio = GameConst.mainCameraScreen.x / 664; // 664x375を1.0とした時の比率

            spriteScale_ = new Vector3(ratio, ratio, 1.0f);

            // Adds the caption control by name, then looks it up by the same name; the styling
            // below is applied only if the lookup succeeds.
            UIMng.GetInstance().AddMessage(new UIMessageBuildInfo("MsgPrologue"));
            msgCtrl_ = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName("MsgPrologue"));

            if (msgCtrl_ != null)
            {
                msgCtrl_.SetColor(Color.white);
                msgCtrl_.SetPitch(new Vector2(0, 40));
                msgCtrl_.SetEdge(true);
                msgCtrl_.SetEdgeColor(Color.black);
                msgCtrl_.SetPos(new Vector3(0, 0, -10.0f));
                float resolutionRatio = GameConst.GetResolutionRatio();
                float dpiRatio = GameConst.GetDpiRatio();
                // Example: dpiRatio 2, resolutionRatio 1.5 and scaleByScreenInch 1 give a uniform
                // scale of about 1.33.
                msgCtrl_.SetScale(Vector3.one * dpiRatio / resolutionRatio * GameConst.scaleByScreenInch);
                msgCtrl_.SetEnable(true);
                msgCtrl_.SetDisp(true);
            }

            return true;
        }

        /// <summary>
        /// Without sharedSprite it loads prologue/&lt;path&gt;.uss, e.g. "anm_pro_1" gives
        /// "prologue/anm_pro_1.uss"; with one it clones that sprite, so the layers reuse the file
        /// loaded for the wall. An empty anim keeps the sprite's default animation.
        /// </summary>
        private Sprite CreateAnim(Sprite parentSprite, string path, string anim = "", Vector3 scale = default(Vector3), bool loop = true, Sprite sharedSprite = null)
        {
            Sprite ret;

            if (sharedSprite == null)
            {
                ret = (new Sprite());
                ret.LoadShare("prologue/" + path + ".uss");
            }
            else
            {
                ret = sharedSprite.Clone();
            }

            if (anim != string.Empty)
            {
                ret.SetAnimNo(anim);
            }
            ret.SetAnimLoop(loop);
            ret.SetPosZIntervalPerIndex(-0.002f);
            ret.SetPos(Vector3.zero);
            // default(Vector3) is the zero vector and means no scale was given, so it falls back
            // to Vector3.one; a real zero scale cannot be requested.
            if (scale != default(Vector3))
            {
                ret.SetScale(scale);
            }
            else
            {
                ret.SetScale(Vector3.one);
            }
            ret.SetDisp(true);

            if (parentSprite != null)
            {
                // The layer attaches to the parent's game object named path:anim, e.g.
                // "pro_1:wall"; if none is found the sprite stays unparented.
                GameObject obj = parentSprite.FindGameObject(path + ":" + anim);
                if (obj) ret.SetParentGameObject(obj);
            }

            return ret;
        }

        /// <summary>
        /// Each cut creates the root and layers, fades in, starts its caption coroutine, ticks
        /// every sprite until the root's non-looping animation ends, then destroys them in reverse
        /// order of creation. Caption coroutines are started, not awaited, so they run alongside
        /// the animation.
        /// </summary>
        private System.Collections.IEnumerator Prologue_coroutine()
        {
            sp_main_ = CreateAnim(null, "anm_pro_1", string.Empty, spriteScale_, false);
            sp_wall_ = CreateAnim(sp_main_, "pro_1", "wall");
            sp_cloud_ = CreateAnim(sp_main_, "pro_1", "cloud", default(Vector3), true, sp_wall_);
            // Only the first cut fades in over 64; later cuts use 16.
            FadeMng.GetInstance().StartFade(0, 64);
            EventManager.scenario.StartCoroutine(Cut1_Mes_coroutine());
            while (sp_main_.IsAnimEnd() == false)
            {
                // Advances at 60 animation frames per second, e.g. a 1/30 s frame advances 2
                // frames, so speed does not depend on frame rate; every layer gets the same amount
                // to stay in step with the root.
                sp_main_.TickAnim(60.0f * Time.deltaTime);
                sp_main_.Update();
                sp_wall_.TickAnim(60.0f * Time.deltaTime);
                sp_wall_.Update();
                sp_cloud_.TickAnim(60.0f * Time.deltaTime);
                sp_cloud_.Update();
                // Once no fade runs and 16 or fewer frames remain, e.g. frame 284 of 300, a
                // 16-frame fade-out overlaps the cut's end; the IsFading check keeps the fade-in
                // whole and stops a running fade-out from restarting.
                if (FadeMng.GetInstance().IsFading() == false)
                {
                    if (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame() <= 16)
                    {
                        FadeMng.GetInstance().StartFade(-1, 16);
                    }
                }
                yield return null;
            }
            // Nulled after destruction so Term will not destroy them a second time.
            sp_cloud_.PreDestroy();
            sp_cloud_ = null;
            sp_wall_.PreDestroy();
            sp_wall_ = null;
            sp_main_.PreDestroy();
            sp_main_ = null;

            sp_main_ = CreateAnim(null, "anm_pro_2", string.Empty, spriteScale_, false);
            sp_wall_ = CreateAnim(sp_main_, "pro_2", "wall");
            sp_cloud_ = CreateAnim(sp_main_, "pro_2", "cloud", default(Vector3), true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_2", "eff", default(Vector3), true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut2_Mes_coroutine());
            while (sp_main_.IsAnimEnd() == false)
            {
                sp_main_.TickAnim(60.0f * Time.deltaTime);
                sp_main_.Update();
                sp_wall_.TickAnim(60.0f * Time.deltaTime);
                sp_wall_.Update();
                sp_cloud_.TickAnim(60.0f * Time.deltaTime);
                sp_cloud_.Update();
                sp_eff_.TickAnim(60.0f * Time.deltaTime);
                sp_eff_.Update();
                if (FadeMng.GetInstance().IsFading() == false)
                {
                    if (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame() <= 16)
                    {
                        FadeMng.GetInstance().StartFade(-1, 16);
                    }
                }
                yield return null;
            }
            sp_eff_.PreDestroy();
            sp_eff_ = null;
            sp_cloud_.PreDestroy();
            sp_cloud_ = null;
            sp_wall_.PreDestroy();
            sp_wall_ = null;
            sp_main_.PreDestroy();
            sp_main_ = null;

            // Text-only card between cuts 2 and 3: no sprites, a caption shown for 2.5 seconds,
            // then a wait for the fade-out to finish before cut 3 is built.
            FadeMng.GetInstance().StartFade(0, 16);
            // No alpha is set here, so the caption keeps the alpha last set by the cut-2 caption
            // coroutine, 1.0 once that has run to the end.
            msgCtrl_.StartMessage("MES_Prologue_04", TextMng.TextSetID.Game);
            yield return new WaitForSeconds(2.5f);
            FadeMng.GetInstance().StartFade(-1, 16);
            while (FadeMng.GetInstance().IsFading())
            {
                yield return null;
            }

            sp_main_ = CreateAnim(null, "anm_pro_3", string.Empty, spriteScale_, false);
            sp_wall_ = CreateAnim(sp_main_, "pro_3", "wall");
            sp_cloud_ = CreateAnim(sp_main_, "pro_3", "cloud", default(Vector3), true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_3", "eff", default(Vector3), true, sp_wall_);
            sp_feather_ = CreateAnim(sp_main_, "pro_3", "feather", default(Vector3), true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut3_Mes_coroutine());

            // Slide duration is the root animation length converted to seconds at 60 frames per
            // second, e.g. 360 frames gives 6 seconds, matching the cut's length.
            SlideSprite(sp_main_, sp_main_.GetAnimFrame() / 60);

            while (sp_main_.IsAnimEnd() == false)
            {
                sp_main_.TickAnim(60.0f * Time.deltaTime);
                sp_main_.Update();
                sp_wall_.TickAnim(60.0f * Time.deltaTime);
                sp_wall_.Update();
                sp_cloud_.TickAnim(60.0f * Time.deltaTime);
                sp_cloud_.Update();
                sp_eff_.TickAnim(60.0f * Time.deltaTime);
                sp_eff_.Update();
                sp_feather_.TickAnim(60.0f * Time.deltaTime);
                sp_feather_.Update();
                if (FadeMng.GetInstance().IsFading() == false)
                {
                    if (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame() <= 16)
                    {
                        FadeMng.GetInstance().StartFade(-1, 16);
                    }
                }
                yield return null;
            }
            sp_feather_.PreDestroy();
            sp_feather_ = null;
            sp_eff_.PreDestroy();
            sp_eff_ = null;
            sp_cloud_.PreDestroy();
            sp_cloud_ = null;
            sp_wall_.PreDestroy();
            sp_wall_ = null;
            sp_main_.PreDestroy();
            sp_main_ = null;

            sp_main_ = CreateAnim(null, "anm_pro_4", string.Empty, spriteScale_, false);
            sp_wall_ = CreateAnim(sp_main_, "pro_4", "wall");
            // Cut 4 puts its two cloud layers in the cloud and eff fields, so Term releases them
            // the same way.
            sp_cloud_ = CreateAnim(sp_main_, "pro_4", "cloud_1", default(Vector3), true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_4", "cloud_2", default(Vector3), true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut4_Mes_coroutine());

            SlideSprite(sp_main_, sp_main_.GetAnimFrame() / 60);

            while (sp_main_.IsAnimEnd() == false)
            {
                sp_main_.TickAnim(60.0f * Time.deltaTime);
                sp_main_.Update();
                sp_wall_.TickAnim(60.0f * Time.deltaTime);
                sp_wall_.Update();
                sp_cloud_.TickAnim(60.0f * Time.deltaTime);
                sp_cloud_.Update();
                sp_eff_.TickAnim(60.0f * Time.deltaTime);
                sp_eff_.Update();
                if (FadeMng.GetInstance().IsFading() == false)
                {
                    if (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame() <= 16)
                    {
                        FadeMng.GetInstance().StartFade(-1, 16);
                    }
                }
                yield return null;
            }
            sp_eff_.PreDestroy();
            sp_eff_ = null;
            sp_cloud_.PreDestroy();
            sp_cloud_ = null;
            sp_wall_.PreDestroy();
            sp_wall_ = null;
            sp_main_.PreDestroy();
            sp_main_ = null;

            // Returns control to the state machine, whose ProcLeave fades out on the next frame;
            // the flag is cleared so a later Term skips StopAllCoroutines.
            ChangeState(State.Leave);
            isStarted_Prologue_coroutine_ = false;
        }

        /// <summary>
        /// Waits 1 second, then fades the first caption from alpha 0 to 1 over 17 frames, i from 0
        /// to 16.
        /// </summary>
        private System.Collections.IEnumerator Cut1_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_01", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0.0f);
            yield return new WaitForSeconds(1.0f);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
        }

        /// <summary>
        /// Shows caption 02 after 0.5 seconds, holds it 3 seconds and fades it out, then swaps to
        /// caption 03 at alpha 0 and fades that in.
        /// </summary>
        private System.Collections.IEnumerator Cut2_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_02", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0.0f);
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            yield return new WaitForSeconds(3.0f);
            for (int i = 16; i >= 0; --i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            msgCtrl_.StartMessage("MES_Prologue_03", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
        }

        /// <summary>
        /// Chains captions 05, 06 and 07, each fading in over 17 frames; 05 holds 1.5 seconds and
        /// 06 holds 3 seconds before fading out, while 07 stays shown.
        /// </summary>
        private System.Collections.IEnumerator Cut3_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_05", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0.0f);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            yield return new WaitForSeconds(1.5f);
            for (int i = 16; i >= 0; --i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            msgCtrl_.StartMessage("MES_Prologue_06", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            yield return new WaitForSeconds(3.0f);
            for (int i = 16; i >= 0; --i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
            msgCtrl_.StartMessage("MES_Prologue_07", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
        }

        private System.Collections.IEnumerator Cut4_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_08", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0.0f);
            yield return new WaitForSeconds(1.0f);
            // Starting at 1 makes this fade-in take 16 frames.
            for (int i = 1; i <= 16; ++i)
            {
                msgCtrl_.SetAlpha(i / 16.0f);
                yield return null;
            }
        }

        private void SlideSprite(Sprite sp, float sec)
        {
            EventManager.scenario.StartCoroutine(SlideSprite_coroutine(sp, sec));
        }

        /// <summary>
        /// Slides the sprite vertically from -offy to offy over sec seconds. offy = (1.5 -
        /// height/width) × mainCameraSize; 1920×1080 gives 0.5625, so offy = 0.9375 ×
        /// mainCameraSize, and a taller aspect gives a shorter slide.
        /// </summary>
        private System.Collections.IEnumerator SlideSprite_coroutine(Sprite sp, float sec)
        {
            Vector3 pos = new Vector3(0, 0, 0);
            Vector2 reso = GameConst.GetResolution();
            float offy = (1.5f - (reso.y / reso.x)) * GameConst.mainCameraSize;
            pos.y = offy;
            float timer = 0.0f;
            while (timer < sec)
            {
                pos.y = Mathf.Lerp(-offy, offy, timer / sec);
                sp.SetPos(pos);
                yield return null;
                // Time is added after the yield, so the first frame is placed exactly at -offy.
                timer += Time.deltaTime;
            }
            // The loop exits before timer reaches sec, so this snaps to the end point; with sec of
            // zero or less the loop is skipped and the sprite jumps straight there.
            pos.y = offy;
            sp.SetPos(pos);
        }

        private void ProcLeave()
        {
            // Step 0 starts an 8-frame fade-out and stops the BGM once; step 1 polls every frame
            // until the fade ends.
            switch (step_)
            {
            case 0:
                FadeMng.GetInstance().StartFade(-1, 8);
                PlayBGM(false);
                ChangeStep(1);
                break;

            case 1:
                if (!FadeMng.GetInstance().IsFading())
                {
                    ChangeState(State.Unload);
                }
                break;
            }
        }
        
        /// <summary>
        /// Releases the bundle loaded in ProcLoadData; End also calls this directly, which is how
        /// Term unloads it.
        /// </summary>
        private void ProcUnload()
        {
            GameMain.UnloadUnusedAssets();
            DataLoader.UnloadAssetBundleFromMemory("prologue");
            ChangeState(State.End);
        }
        
        /// <summary>
        /// Re-enables the sleep that ProcStart disabled; the state returns to None, making IsBusy
        /// false.
        /// </summary>
        private void ProcEnd()
        {
            Sleep.Enable();
            ChangeState(State.None);
        }

        private enum State
        {
            None,
            Start,
            Load,
            LoadData,
            Enter,
            Main,
            Leave,
            Unload,
            End,
            Num,
        }
    }
}
