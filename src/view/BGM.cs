/*
 * Turns the shared BGM object on or off every frame from the game state; initialize and setSoft
 * pass straight through to it.
 */
using UnityEngine;

namespace view {
    public class BGM : View {
		public BGM(ViewParent parent, object logic) : base(parent, logic) 
		{
			_stage = logic as logic.Stage;
			_platform = logic as logic.Platform;
			_bgm = GameObject.Find("BGM").GetComponent<BGMScript>();
		}

        public void initialize(string name, bool needLoop = false)
        {
			// 開始前から存在したオブジェクト
            _bgm.initialize(_stage, name, needLoop);
		}

        public override void releaseGameObjects()
        {
            _bgm.release();
        }
        public void setSoft()
        {
            _bgm.setSoft();
        }

        // 毎フレーム、ロジック後に呼ばれます。
        public override void viewUpdate(float dt)
        {
			// ポーズ
			if (_platform.IsPaused) {
				// Pause takes priority over every other check.
				_bgm.off(1.0f);
				return;
			}
			// ステージ以外では常に再生
			if (_stage == null) {
				_bgm.on();
				return;
			}
			// 走行中以外
			if (_stage.StateController.CurrentState != logic.Stage.State.RUN) {
				_bgm.off(1.0f);
				return;
			}
			// 少し先にフェードアウト
			if ((uint)_stage.Hero.CurrentUnitPos > _stage.Game.StageLength - 20) {
				_bgm.off(1.0f);
				return;
			}
			// 少し後にフェードイン
			if ((uint)_stage.Hero.CurrentUnitPos > 16) {
				_bgm.on();
				return;
			}
		}

        public override void pause()
        {
        }

        public override void resume()
        {
        }

	    logic.Stage _stage;
		logic.Platform _platform;
		BGMScript _bgm;

	    float _prevPosx;
	}
}
