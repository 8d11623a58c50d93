/// <summary>
/// 状态标志位
/// </summary>
public class FlagState
{
    /// <summary>
    /// Starts true. The download loops keep going only while State is true.
    /// </summary>
    private bool m_state;
    /// <summary>
    /// 当前状态
    /// </summary>
    public bool State { get { return m_state; } }

    private bool m_isClose;
    /// <summary>
    /// 是否已经关闭
    /// </summary>
    public bool IsClose { get { return m_isClose; } }

    /// <summary>
    /// 构造函数
    /// </summary>
    public FlagState()
    {
        m_state = true;
        m_isClose = false;
    }

    /// <summary>
    /// 设置为激活状态
    /// </summary>
    public void SetActive()
    {
        // Once closed, the flag can never be reactivated, so State stays false.
        if (m_isClose) return;
        m_state = true;
    }

    /// <summary>
    /// 设置为非激活状态
    /// </summary>
    public void SetInactive()
    {
        m_state = false;
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void Close()
    {
        m_isClose = true;
        m_state = false;
    }
}
