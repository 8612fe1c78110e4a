/*
 * Frames the level for a follow camera. Start widens too-narrow map margins to the screen aspect,
 * computes the orthographic size that shows the whole map and the map's centre, and optionally
 * starts there fully zoomed out. After a one-second Invoke, Update shrinks the size to 3.2 and
 * refreshes the cached extents through setLimits. Each frame it moves toward
 * calculateNextPosition, which clamps the archer registered in GameState so the view stays inside
 * the margins.
 */
using UnityEngine;

public class CameraMoveScript : MonoBehaviour
{
    public Transform mapLeftMargin;
    public Transform mapRightMargin;
    public Transform mapBottomMargin;
    public Transform mapTopMargin;
    public bool zoomOnInit = true;

    /// <summary>
    /// Map bounds from the margin objects plus the half-size of the current view; setLimits must
    /// refresh the extents after any orthographic size change.
    /// </summary>
    private float _minX, _maxX, _minY, _maxY, _horzExtent, _vertExtent;
    private bool _allowZoomIn;
    [HideInInspector] public bool didZoomIn;
    private bool _didSetInitialPosition;

    private float _fullOrthoSize;
    private float _midX;
    private float _midY; 
    /// <summary>
    /// Added after clamping, so it can shift the view past the margins.
    /// </summary>
    [HideInInspector]
    public float xOffset;

    private Camera _mainCamera;

    private float _previousZoomScale;

    void Start ()
    {
        _mainCamera = Camera.main;
        
        float mapHeight =
            mapTopMargin.position.y
            - mapBottomMargin.position.y;
        // Half the width the camera sees at full map height. A map narrower than twice this is
        // widened symmetrically around its middle, and the margins' y and z are set to 0.
        float minWidthMap = mapHeight * _mainCamera.aspect / 2;
        float mapWidth =
            mapRightMargin.position.x
            - mapLeftMargin.position.x;
        float mapMidX = (mapLeftMargin.position.x + mapRightMargin.position.x) / 2;

        if (mapWidth < minWidthMap * 2) {
            mapLeftMargin.position = new Vector3(
                mapMidX - minWidthMap
                , 0
                , 0
            );
            mapRightMargin.position = new Vector3(
                mapMidX + minWidthMap
                , 0
                , 0
            );
        }
        
        setLimits();
        _previousZoomScale = _vertExtent;

        float screenRatio = (float)Screen.width / (float)Screen.height;

        _minX = mapLeftMargin.position.x;
        _maxX = mapRightMargin.position.x;
        _minY = mapBottomMargin.position.y;
        _maxY = mapTopMargin.position.y;

        // Largest size that fits inside the map both ways; e.g. width 40, ratio 2 and height 30
        // give min(40 / 2 / 2, 15) = 10.
        _fullOrthoSize = (_maxX - _minX);
        _fullOrthoSize /= screenRatio;
        _fullOrthoSize /= 2;
        float necessaryHeight = (_maxY - _minY) / 2;
        _fullOrthoSize = Mathf.Min(_fullOrthoSize, necessaryHeight);
        GameState.sharedInstance().maxCameraSize = _fullOrthoSize;

        _midX = (_maxX + _minX) / 2;
        // Vertical centre of the map: with minY 0, maxY 30 and size 10 it gives 30 - 10 - 5 = 15.
        _midY = _maxY - _fullOrthoSize - ((_maxY - _minY - (_fullOrthoSize * 2))/2);

        // Without zoomOnInit the camera keeps its own size and zooming is marked as done.
        if (!zoomOnInit) {
            didZoomIn = true;
            _allowZoomIn = true;
        } else {
            Camera.main.orthographicSize = _fullOrthoSize;
        }

        setLimits();

        Vector3 position = Camera.main.transform.position;
        position.x = _midX;
        position.y = _midY;
        Camera.main.transform.position = position ;

        Invoke("allowZoomIn", 1.0f);
    }

    void Update ()
    {
        if (_allowZoomIn && !didZoomIn) {
            // Zooms in at 2.4 units per second until the size reaches 3.2.
            Camera.main.orthographicSize -= Time.deltaTime * 2.4f;
            if (Camera.main.orthographicSize <= 3.2f) {
                Camera.main.orthographicSize = 3.2f;
                didZoomIn = true;
            }

            setLimits();
        }

        if (!_didSetInitialPosition) {
            _didSetInitialPosition = true;
            Camera.main.transform.position = calculateNextPosition();
        } else {
            Vector3 nextPosition = calculateNextPosition();
            Vector3 currentPosition = Camera.main.transform.position;
            float lerpSpeed = 0.2f;
            // While the size is changing the camera snaps to the target; otherwise it eases 20% of
            // the way each frame.
            if (_previousZoomScale != _vertExtent) {
                lerpSpeed = 1;
            }
            _previousZoomScale = _vertExtent;
            Camera.main.transform.position = Vector3.Lerp(currentPosition, nextPosition, lerpSpeed);   
        }
    }

    public void setLimits()
    {
        _vertExtent = _mainCamera.orthographicSize;

		float screenRatio = (float)Screen.width/(float)Screen.height;
		_horzExtent = _vertExtent * screenRatio;
    }

    private void allowZoomIn()
    {
        _allowZoomIn = true;
    }
    
    public Vector3 calculateNextPosition()
    {
        if (GameState.sharedInstance().bowman == null) {
            return Camera.main.transform.position;
        }

        Vector3 position = GameState.sharedInstance().bowman.transform.position;
        // Clamps against each margin; when both sides bind, the view is wider than the map and is
        // centred instead. E.g. minX 0, maxX 10, extent 8 and x 3 clamp to 8, then 2, then 8
        // again, three clamps, so x becomes 5.
        int limitedMargins = 0;
        float proposedPositionX = position.x;
        if (position.x - _horzExtent < _minX) {
            proposedPositionX = _minX + _horzExtent;
            limitedMargins++;
        }
        
        if (proposedPositionX + _horzExtent > _maxX) {
            proposedPositionX = _maxX - _horzExtent;
            limitedMargins++;
            if (proposedPositionX - _horzExtent < _minX) {
                proposedPositionX = _minX + _horzExtent;
                limitedMargins++;
            }
        }
        
        if (limitedMargins >= 2) {
            proposedPositionX = _midX;
        }
        position.x = proposedPositionX;

        float proposedPositionY = position.y;
        limitedMargins = 0;
        if (position.y - _vertExtent < _minY) {
            proposedPositionY = _minY + _vertExtent;
            limitedMargins++;
        } 
        
        if (proposedPositionY + _vertExtent > _maxY) {
            proposedPositionY = _maxY - _vertExtent;
            limitedMargins++;
            if (proposedPositionY - _vertExtent < _minY) {
                proposedPositionY = _minY + _vertExtent;
                limitedMargins++;
            } 
        }
        
        if (limitedMargins >= 2) {
            proposedPositionY = _midY;
        }
        position.y = proposedPositionY;
        // Fixed camera depth of -10 on z.
        position.z = -10;
        position.x += xOffset;
        return position;
    }
}
