/*
 * Scrolls the parallax background layers found under /Background and switches their sprites as the
 * hero moves along the stage. setPosBGs builds a list of entries, each holding a stage position
 * with a sprite and distance per layer. updateLayers moves _posIndex along that list from the
 * hero's unit position. viewUpdate shifts each shown layer by camera travel divided by its
 * distance and fades its brightness.
 */
using System.Collections.Generic;
using UnityEngine;
using logic;
using logic.level;

namespace view {
	public class BackgroundView : View {
		public class Layer {
			public Transform transform;
			public SpriteRenderer leftRenderer, rightRenderer;
			public Vector3 initialPos; // 画面に表示されているときののポジション
			/// <summary>
			/// Divides camera travel, so larger values scroll more slowly.
			/// </summary>
			public float distance; // カメラの模擬的な距離
			public bool on;
			public float alpha;
		}
		
        private class SpritesDist {
            public Sprite sprite;
            public float dist;
        }
		private class PosSpritesDist {
            public uint pos;
            public List<SpritesDist> spritesDists = new List<SpritesDist>();
		}

        static readonly float fadeTime = 1;
        static readonly uint fadeOutUnitInterval = 10;

		public BackgroundView(ViewParent parent, object logic) : base(parent, logic)
		{
			_platform = (Platform)logic;
            
			var root = GameObject.Find("/Background");
            if (root == null) {
                return;
            }
            
			// Every child of /Background becomes a layer and needs children named left and right;
			// all layers start hidden.
			foreach (Transform t in root.transform) {
				var go = t.gameObject;
				Layer l = new Layer();
				l.leftRenderer = t.Find("left").GetComponent<SpriteRenderer>();
				l.rightRenderer = t.Find("right").GetComponent<SpriteRenderer>();
				var tr = go.GetComponent<Transform>();
				l.transform = tr;
				l.initialPos = tr.position;
				l.distance = 1;
				l.alpha = 1;
				setLayerSprite(l, null);
				
                _layers.Add(l);
			}
		}
		
		public void setPosBGs(StageConfig.PosBGs posBGs)
		{
            var stage = _platform as logic.Stage;
			for (int i = 0; i < posBGs.Count; ++i) {
				var posBG = posBGs[i];
                int pos;
                // Negative positions count back from the stage end: with StageLength 500, -30
                // becomes 470. Outside a stage, or when the result is still negative, the position
                // is clamped to 0.
                if (stage != null && posBG.pos < 0) {
                    pos = stage.Game.StageLength + posBG.pos;
                }
                else {
                    pos = posBG.pos;
                }
                if (pos < 0) {
                    pos = 0;
                }
                
				addLayers((UnitPos)pos, posBG.bgLayers);
			}
		}
		
		public override void releaseGameObjects()
		{
			foreach (var l in _layers) {
				l.transform.position = l.initialPos;
				setLayerSprite(l, null);
			}
            _posSpritesDists = new List<PosSpritesDist>();
			// -1 makes the next updateLayers start again from the first entry.
			_posIndex = -1;
		}
		
		public override void viewUpdate(float dt)
		{
			// 表示の更新
			updateLayers();
			// 振る舞いの更新
			float currentCameraX;
			{
                phys.Transform tr = _platform.Camera.Transform; 
				currentCameraX = tr.position.x - Common.cameraInitialPosX;
			}
			foreach (var l in _layers) {
				if (!l.on) {
					continue;
				}
				// The offset wraps every cameraWidth: with distance 2 and cameraWidth 20, camera x
				// 30 gives -15 and camera x 50 gives -5.
				float diffx = -Mathf.Repeat(currentCameraX / l.distance, Common.cameraWidth);
				l.transform.position = new Vector3(l.initialPos.x + diffx, l.initialPos.y, l.initialPos.z);
				if (_fadeOut) {
					if (l.alpha > 0) {
						// Each frame moves alpha by dt / fadeTime, so a full fade takes one second
						// with fadeTime 1.
						setLayerAlpha(l, Mathf.Max(0, l.alpha - dt / fadeTime));
					}
				}
				else {
					if (l.alpha < 1) {
						setLayerAlpha(l, Mathf.Min(1, l.alpha + dt / fadeTime));
					}
				}
			}
		}

        public override void pause()
        {
        }

        public override void resume()
        {
        }

        private void addLayers(UnitPos pos, StageConfig.BGLayers layers)
		{
			if (_posSpritesDists.Count > 0) {
				// 最後に追加したスプライトと同じスプライトリストを指定してきたら追加しない
				var posSprites = _posSpritesDists[_posSpritesDists.Count - 1];
				var sprites = posSprites.spritesDists;
				bool shouldAdd = false;
				int idx = 0;
				// Compares the new list with the last entry layer by layer. It is added only if a
				// distance or sprite differs or it has more layers, so a list that matches the
				// last entry's first layers is skipped.
				foreach (var layer in layers) {
					if (idx >= sprites.Count) {
						shouldAdd = true;
						break;
					}
					var spritesDist = sprites[idx];
                    
					if (spritesDist.dist != layer.distance ||
					    spritesDist.sprite != SpritesHolder.GetSprites()["backgrounddata/" + layer.spriteName]) {
                        shouldAdd = true;
                        break;
					}
                    ++idx;
				}
				if (!shouldAdd) {
					return;
				}
			}
            
			PosSpritesDist posSpritesDist = new PosSpritesDist();
			posSpritesDist.pos = (uint)pos;
			foreach (var layer in layers) {
				SpritesDist spritesDist = new SpritesDist();
				spritesDist.dist = layer.distance;
				spritesDist.sprite = SpritesHolder.GetSprites()["backgrounddata/" + layer.spriteName];
				posSpritesDist.spritesDists.Add(spritesDist);
			}
			_posSpritesDists.Add(posSpritesDist);
		}
		
		private void setLayerSprite(Layer l, Sprite sprite)
		{
			bool on = sprite != null; 
			l.on = on;
			// Showing or hiding a layer resets it to full brightness and white.
			l.alpha = 1;
			foreach (Transform child in l.transform) {
				SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();
				renderer.sprite = sprite;
				renderer.enabled = on;
				renderer.color = Color.white;
			}
		}
		
		private void setLayerAlpha(Layer l, float alpha)
		{
			if (alpha == l.alpha) {
				return;
			}
			l.alpha = alpha;
			// Alpha here scales RGB toward black while the colour's own alpha stays 1, so layers
			// darken rather than turn transparent.
			l.leftRenderer.color = new Color(alpha, alpha, alpha);
			l.rightRenderer.color = new Color(alpha, alpha, alpha);
		}

		private void updateLayers()
		{
			Hero hero = _platform.Hero;
			UnitPos unitPos = hero.CurrentUnitPos;
			// 表示が切り替わるか
			bool isChanged = false;
			_fadeOut = false;
            
			// The first call takes entry 0, which expects setPosBGs to have added at least one
			// entry.
			if (_posIndex == -1) {
				_posIndex = 0;
				isChanged = true;
			}
			else {
				if (_posIndex + 1 < _posSpritesDists.Count) {
                    uint nextPos = _posSpritesDists[_posIndex + 1].pos;
					if (nextPos <= (uint)unitPos) {
						_posIndex++;
						isChanged = true;
					}
					else if (nextPos - fadeOutUnitInterval <= (uint)unitPos) {
						_fadeOut = true;
					}
				}
                else if (_posIndex > 0) {
                    // Steps back one entry only when the current entry is the last and the hero is
                    // before its position.
                    var pos = _posSpritesDists[_posIndex].pos;
                    if (pos > (uint)unitPos) {
                        _posIndex--;
                        isChanged = true;
                    }
                }
			}
			
			if (isChanged) {
				var sprites = _posSpritesDists[_posIndex].spritesDists;
				int idx = 0;
				foreach (var spritesDist in sprites) {
					if (idx >= _layers.Count) {
						break;
					}
					var layer = _layers[idx];
					layer.distance = spritesDist.dist;
					setLayerSprite(layer, spritesDist.sprite);
					// New sprites start dark at alpha 0 and brighten in viewUpdate, since _fadeOut
					// was reset. Layers beyond the entry's count are hidden, and sprites beyond
					// the layer count are ignored.
					setLayerAlpha(layer, 0);
					++idx;
				}
				for (; idx < _layers.Count; ++idx) {
					var layer = _layers[idx];
					setLayerSprite(layer, null);
				}
			}
		}

		Platform _platform;
		bool _fadeOut;
		List<Layer> _layers = new List<Layer>();
		List<PosSpritesDist> _posSpritesDists = new List<PosSpritesDist>();
        // 今どの背景を表示しているか
        int _posIndex = -1;
    }
}
