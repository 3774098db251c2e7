/*
 * Shows the chosen model and lets the user rotate it by dragging. changeModel swaps the single
 * child model and fits its size, while Update turns the child about camera-relative axes captured
 * when a touch starts. A static _instance set in Awake lets other scripts reach it. Screen limits
 * computed in Start stop drags near the bottom edge or the right edge from turning the model on
 * one of the axes.
 */
using Lean.Touch;
using UnityEngine;

public class ModelTransform : MonoBehaviour
{
    public static ModelTransform _instance;
    // 当前激活的相机
    public Camera mainCamera;

    //前一帧触屏的坐标
    private Vector2 previousPosition;
    //当前帧触屏坐标与前一帧的差值
    private Vector2 offset;
    //触屏改变对象即传入的目标物体
    private Transform childTransform;

    /// <summary>
    /// Degrees per pixel are 30 × speed, so the default 0.005 gives 0.15°, and a 20 px drag turns
    /// 3°.
    /// </summary>
    public float speed = 0.005f;

    private Vector3 left;
    private Vector3 down;
    private int limitY;
    private int limitX;
    /// <summary>
    /// -1 means no model yet, so the first changeModel call always goes ahead.
    /// </summary>
    private int model_id = -1;

    private void Awake()
    {
        _instance = this;
    }
    void Start()
    {
        // E.g. on a 1080 × 1920 screen, limitY = 384 and limitX = 950 pixels.
        limitY = (int)(Screen.height * .2);
        limitX = (int)(Screen.width * .88);
        childTransform = transform.GetChild(0);
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The axes are read once when a touch begins, so they stay fixed for the whole drag.
            left = -mainCamera.transform.right;
            down = - mainCamera.transform.up;
        }
        UpdateChildPosition();
    }

    public void changeModel(GameObject obj, int modelId)
    {
        Debug.Log("currid" + model_id + "newid" + modelId);
        // Picking the model already shown keeps it as it is, with its rotation and scale.
        if (modelId == model_id)
            return;
        model_id = modelId;
        // Needs a child to exist: the current model, or a placeholder before the first one.
        Destroy(transform.GetChild(0).gameObject);
        obj = Instantiate(obj, transform);
        childTransform = obj.transform;
        obj.layer = 5;
        childTransform.localEulerAngles = new Vector3(0, 180, 0);
        childTransform.localPosition = new Vector3(0, 0, 0);

        LeanScale leanScale = obj.AddComponent<LeanScale>();
        leanScale.RequiredFingerCount = 2;
        leanScale.IgnoreIsOverGui = true;
        AnimController._instance.ChangeModel(obj);
        MeshFilter meshFilter = childTransform.GetComponent<MeshFilter>();
        if(meshFilter != null)
        {
            Vector3 size = meshFilter.mesh.bounds.size;

            // Fits the mesh bounds into 0.8 wide by 1.2 high using the smaller factor, e.g. size
            // (2, 4) gives 0.4 and 0.3, so 0.3 is used and the model becomes 0.6 by 1.2. Only a
            // MeshFilter on the root is checked.
            float scaleX = 0.8f / size.x;
            float scaleY = 1.2f / size.y;
            if (scaleX < scaleY)
            {
                childTransform.localScale = new Vector3(scaleX, scaleX, scaleX);
            }
            else
            {
                childTransform.localScale = new Vector3(scaleY, scaleY, scaleY);
            }
        }
    }
    void UpdateChildPosition()
    {
        if (LeanTouch.Fingers.Count > 0)
        {
            if (Input.GetMouseButtonDown(0))
            {
                previousPosition = Input.mousePosition;
            }

            if (Input.GetMouseButton(0))
            {
                offset = LeanTouch.Fingers[0].ScreenPosition - previousPosition;
                //重置 previousPosition ，为下一次计算 offset 值做处理
                previousPosition = LeanTouch.Fingers[0].ScreenPosition;
                // A jump over 100 px in one frame is discarded rather than turned into a sudden
                // spin.
                if (Mathf.Abs(offset.x) > 100 || Mathf.Abs(offset.y) > 100)
                {
                    offset = Vector2.zero;
                }
                float xValue = offset.x;
                float yValue = -offset.y;
                // Only a single finger rotates; two fingers are left to LeanScale, and touches on
                // GUI are ignored.
                if (LeanTouch.Fingers.Count == 1 && !LeanTouch.GuiInUse )
                {
                    // Screen y grows upward, so touches in the bottom 20% do not turn the model
                    // about the horizontal axis, and touches in the right 12% do not turn it about
                    // the vertical axis.
                    if (Input.mousePosition.y > limitY)
                    {
                        childTransform.RotateAround(childTransform.position, left, yValue * 30 * speed);
                    }
                    if (Input.mousePosition.x < limitX)
                    {
                        childTransform.RotateAround(childTransform.position, down, xValue * 30 * speed);
                    }
                }
            }

        }
    }
}
