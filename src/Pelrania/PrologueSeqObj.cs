/*
 * Runs the prologue as a game sequence: OnInit creates and starts a PrologueScene, Update drives
 * it each frame, and once the scene is idle the sequence jumps to TOWN; OnTerm tears the scene
 * down.
 */
using solritor;

namespace Pelrania
{
    public class PrologueSeqObj : SequenceObj
    {
        private PrologueScene scene_;

        public PrologueSeqObj(SEQID seqID)
        {
            Init(seqID);
        }

        private void Init(SEQID seqID)
        {
            seqID_ = seqID;

            isPause_ = false;
            isDisp_ = true;
            isOperate_ = true;
        }

        private void Term()
        {
        }

        public override void Update()
        {
            scene_.SetDisp(isDisp_);
            scene_.SetOperate(isOperate_);

            scene_.Update();

            // IsBusy turns false once the scene has unloaded and returned to None.
            if (!scene_.IsBusy())
            {
                SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 0);
            }
        }

        /// <summary>
        /// Start makes the scene busy, so the first Update does not jump straight to TOWN.
        /// </summary>
        public override void OnInit(SEQID prevSeqID, int param)
        {
            FadeMng.GetInstance().Reset();
            scene_ = new PrologueScene();
            scene_.Init();
            scene_.SetUIEnable(true);
            scene_.SetDisp(true);
            scene_.SetOperate(true);
            scene_.Start();
        }

        public override void OnTerm(bool isAbort)
        {
            scene_.Term();
            scene_ = null;
        }

        public override void OnReturn(SEQID retSeqID, int param)
        {
        }

        public PrologueScene GetPrologueScene()
        {
            return scene_;
        }
    }
}
