/*
 * Moves a sprite around an ellipse centred on CenterPosition, with a small vertical bob on top,
 * and eases its position toward that target each frame. Awake stores the inspector Radius as the
 * full radius and restarts the radius from zero. Update waits out TimeToBorn and then fades the
 * sprite in while growing the radius. If a CYEEmoKid component is present, it instead fades the
 * sprite out and widens the radius.
 */
using UnityEngine;

/// <summary>
/// 圆圈动画
/// </summary>
public class CYECircularAnimation : MonoBehaviour {

	/// <summary>
	/// 初生延时
	/// </summary>
	public float TimeToBorn = 0.0f;

	/// <summary>
	/// 生命时间
	/// </summary>
	[HideInInspector]
	public float TimeOfLife = 0.0f;

	/// <summary>
	/// 渲染器精灵
	/// </summary>
	SpriteRenderer MySpriteRenderer;

	/// <summary>
	/// 是否有渲染器精灵
	/// </summary>
	bool HaveMySpriteRenderer = false;

	/// <summary>
	/// 动画计时器
	/// </summary>
	float AnimTimer = 0.0f;

	/// <summary>
	/// 起始相位
	/// </summary>
	public float BeginPhase = 0.0f;

	/// <summary>
	/// 这个圈圈当前的透明度,从0到1
	/// </summary>
	private float Opacity = 1.0f;

	/// <summary>
	/// 动画中心
	/// </summary>
	public Vector3 CenterPosition = Vector3.zero;

	/// <summary>
	/// 动画速度
	/// </summary>
	public float Speed = 0.1f;

	/// <summary>
	/// 默认动画半径
	/// </summary>
	private float DefaultRadius = 0.4f;

	/// <summary>
	/// 动画半径
	/// </summary>
	public float Radius = 0.4f;

	/// <summary>
	/// 动画圆圈形状比例
	/// </summary>
	public Vector2 ShapeRatio = Vector2.one;

	/// <summary>
	/// 上下摇晃计时器
	/// </summary>
	float BouncingTimer = 0.0f;

	/// <summary>
	/// 上下摇晃起始相位
	/// </summary>
	public float BouncingBeginPhase = 0.0f;

	/// <summary>
	/// 上下摇晃速度
	/// </summary>
	public float BouncingSpeed = 1.0f;

	/// <summary>
	/// 上下摇晃幅度
	/// </summary>
	public float BouncingSpread = 0.1f;

    //==========================================================================================================================================

    /// <summary>
    /// 脚本初始化
    /// </summary>
    void Awake()
    {
        #region Boundaries

        // A small positive floor keeps the ellipse from collapsing to a line or a point when a
        // zero or negative ratio is set.
        ShapeRatio.x = Mathf.Max(ShapeRatio.x, 0.001f);
        ShapeRatio.y = Mathf.Max(ShapeRatio.y, 0.001f);

        BouncingBeginPhase = Random.value;

        MySpriteRenderer = GetComponent<SpriteRenderer>();
        if (MySpriteRenderer) {
            HaveMySpriteRenderer = true;
        }

        // The configured Radius becomes the target and the live Radius starts at zero, so the
        // orbit grows outward as Update lerps toward it.
        DefaultRadius = Radius;
        Radius = 0.0f;

        #endregion
    }

    //==========================================================================================================================================

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        #region Decrease TimeToBorn

        float fake_fast_coeficent = 6.0f;
        // TimeToBorn counts down six times faster than real time, so a value of 1.2 ends after
        // about 0.2 seconds.
        TimeToBorn -= Time.deltaTime * fake_fast_coeficent;
        if (TimeToBorn > 0.0f) {
            return;
        }

        #endregion

        #region Time Of Life

        TimeOfLife += Time.deltaTime;

        float need_radius = DefaultRadius;
        if (GetComponent<CYEEmoKid>()) {

            // With a CYEEmoKid attached, the sprite fades out over one second and the target
            // radius grows to DefaultRadius plus 1. Otherwise the sprite fades in over a second
            // and the radius scales from zero up to DefaultRadius.
            Opacity = Mathf.Clamp(Opacity - Time.deltaTime, 0.0f, 1.0f);
            need_radius = DefaultRadius + (1.0f - Opacity);

        } else {

            Opacity = Mathf.Clamp(Opacity + Time.deltaTime, 0.0f, 1.0f);
            need_radius = DefaultRadius * (Opacity);

        }
        Radius = Mathf.Lerp(Radius, need_radius, Time.deltaTime * 4.0f);

        //渲染器颜色
        if (HaveMySpriteRenderer) {
            Color c = MySpriteRenderer.color;
            c.a = Opacity;
            MySpriteRenderer.color = c;
        }

        BouncingTimer += Time.deltaTime * BouncingSpeed;
        if (BouncingTimer >= 1.0f) {
            BouncingTimer -= 1.0f;
        }

        Vector3 new_pos = Vector3.zero;
        // The phase is counted in turns, so the default Speed of 0.1 makes one revolution every 10
        // seconds. ShapeRatio stretches each axis: Radius 0.4 with a ratio of (2, 1) gives
        // half-widths of 0.8 and 0.4.
        new_pos.x = Mathf.Sin((Time.time * Speed + BeginPhase) * Mathf.PI * 2.0f) * Radius * ShapeRatio.x;

        new_pos.y = Mathf.Cos((Time.time * Speed + BeginPhase) * Mathf.PI * 2.0f) * Radius * ShapeRatio.y;
        new_pos.y += Mathf.Cos((BouncingTimer + BouncingBeginPhase) * Mathf.PI * 2.0f) * BouncingSpread;

        transform.position = Vector3.Lerp(transform.position, new_pos + CenterPosition, Time.deltaTime * 4.0f);

        #endregion
    }
}
