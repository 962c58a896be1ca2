/*
 * Moves the camera each physics step. In a Stage it follows the hero along X up to the lane's end
 * and chooses Y from the hero's lane. On any other platform it eases to a fixed village spot.
 * Motion is smoothed with SmoothDamp over a fixed delta, and a short random vertical shake can be
 * added on top. updateState turns the interpolated state into camera-relative transforms. _maxX
 * stays 0 until setup runs.
 */
using UnityEngine;

using misc;
using logic;
using phys;

namespace logic {
public class Camera : Body {
    
    public Rect Rect {
        get { return _rect; }
        set { _rect = value; }
    }
    public State StateForRender {
        get { return _stateForRender; }
    }
    
    private static float cameraMinPosY = 1.04f;
    private static float cameraMaxPosY = 1.08f;
    private static float camera5thPosY = 3.5f;
    private static float camera1stPosY = -0.4f;
    private static float villageCameraPosY = 0.2f;
    
	private Platform _platform;
    private Hero _hero;
    private Rect _rect = new Rect();
    
    private float _maxX;
    private float _targetX;
    private float _targetY;
    private float _speedX;
    private float _speedY;
    
    private float _secShakeTime;
    private float _shakeAmount = 0.3f;
    private float _shakeDy;
    
    private State _stateForRender = new State();
    
    public Camera(Platform platform) {
        reset(ID.camera);
        _platform = platform;
        _hero = _platform.Hero;
        
        setPosX(Common.cameraInitialPosX);
        setPosY(cameraMinPosY);

        // The stored X includes cameraDampXCompensation and the targets do not; update subtracts
        // the offset before damping and adds it back afterwards.
        _targetX = Transform.position.x - Common.cameraDampXCompensation;
        _targetY = Transform.position.y;
    }
    
    public override void release() {
    }
    
    public void setup(uint laneLength, Floor initialFloor) {
		// With laneLength 100, a view width of 10 units and a unit width of 1, _maxX is 90, so the
		// view stops at the lane's end.
		_maxX = (laneLength - (uint)Common.cameraWidthUnitSize) * Common.worldUnitWidth;
        
        if (initialFloor == Floor.campin) {
            setPosY(camera1stPosY);
        } else if (initialFloor == Floor.jukum) {
            setPosY(camera5thPosY);
        } else {
            setPosY(cameraMinPosY);
        }
        _targetY = Transform.position.y;
    }

    public void updateState(float remainder, State currentState, State prevState) {
        this._stateForRender.updateFromStates(remainder, currentState, prevState);

        phys.Transform t = this._stateForRender.getTransformById(GID.basic, ID.camera);
        this._rect.position = t.position;

        // Shifts every transform by the negative camera position so rendering is camera-relative;
        // the camera's own entry then gets a transform that carries its position.
        this._stateForRender.addTransformToAll(new phys.Transform(-this._rect.position, Quaternion.identity, Vector3.one));
        this._stateForRender.addTransform(GID.basic, ID.camera, new phys.Transform(this._rect.position, Quaternion.identity, Vector3.one));
    }
	
    override public void update(uint seq) {
        float x = Transform.position.x;
        float y = Transform.position.y;
        
        float heroX = Mathf.Min(_hero.Transform.position.x - Common.cameraXDiffFromHero, _maxX);
        float heroY = _targetY;
        
        if (_platform is Stage) {
            if (_hero.CurrentLane == Floor.campin) {
                heroY = camera1stPosY;
            } else if ((int)_hero.CurrentLane == Common.lanesCount) {
                heroY = camera5thPosY;
            } else {
                heroY = Mathf.Clamp(heroY, cameraMinPosY, cameraMaxPosY);
            }
            
            // This is the height the hero can reach on the fifth lane. deltaY is its gap to the
            // lowest camera height, so the camera rises as the hero climbs, but never above
            // camera5thPosY.
            float lane5thYPos = Common.lanesInitialHeight + Common.lanesYDistance * 3f + Common.heroRadius + Common.extraHeightForJumpUp;
            float deltaY = lane5thYPos - cameraMinPosY;
            heroY = Mathf.Max(heroY, _hero.Transform.position.y - deltaY);
            heroY = Mathf.Min(heroY, camera5thPosY);
            
            // The X target moves only when the hero is past the start point or ahead of the
            // camera's current uncompensated X. Otherwise the old target stays.
            if (heroX > Common.cameraInitialPosX - Common.cameraDampXCompensation || heroX > x - Common.cameraDampXCompensation) {
                _targetX = heroX;
                if (_hero.isRunningState()) {  // 점프가 아닌 러닝일 경우만, Y 는 추적함. 즉, 점프하는 동안은 Y 방향으로는 카메라가 움직이지 않음.
                    _targetY = heroY;
                }
            }
        } else {
            _targetX = Common.cameraInitialPosX;
            _targetY = villageCameraPosY;
        }
        
        updateShake();
        
        setPosX(Mathf.SmoothDamp(x - Common.cameraDampXCompensation, _targetX, ref _speedX, Common.cameraDampXTime, Mathf.Infinity, Common.fixedDeltaTime) + Common.cameraDampXCompensation);
        // Shake is added after damping, so the next update reads a Y that still includes the last
        // shake offset.
        setPosY(Mathf.SmoothDamp(y, _targetY, ref _speedY, Common.cameraDampYTime, Mathf.Infinity, Common.fixedDeltaTime) + _shakeDy);
    }
    
    /// <summary>
    /// Snaps with no damping and zeroes both speeds so SmoothDamp carries no leftover velocity. In
    /// a Stage, only X is snapped.
    /// </summary>
    public void resetPosToTarget() {
        if (_platform is Stage) {
            float x = _hero.Transform.position.x - Common.cameraXDiffFromHero;
            if (x > _maxX) {
                x = _maxX;
            }
            setPosX(x + Common.cameraDampXCompensation);
        } else if (_platform is Village) {
            _targetX = Common.cameraInitialPosX;
            setPosX(_targetX + Common.cameraDampXCompensation);
            
            _targetY = villageCameraPosY;
            setPosY(_targetY);
        }
        
        _speedX = 0;
        _speedY = 0;
    }

    public void shake(float sec = 0.2f, float amount = 0.2f) {
        _secShakeTime = sec;
        _shakeAmount = amount;
    }
    
    /// <summary>
    /// Each step scales a random value divided by 100 by the remaining time, capped at 1, and by
    /// the amount. A draw of 50 with 0.2 s left and amount 0.2 gives 0.02.
    /// </summary>
    private void updateShake() {
        if (_secShakeTime > 0) {
            _shakeDy = G.random.Next(-100, 100)/100f;
            _shakeDy *= Mathf.Min(_secShakeTime, 1f);
        
            _shakeDy *= _shakeAmount;
            
            _secShakeTime -= Common.fixedDeltaTime;
        } else {
            _secShakeTime = 0;
            _shakeDy = 0;
        }
    }
}

}
