/*
 * Measures download throughput on two background threads and turns it into a per-call delay that
 * holds downloads near a speed limit. Download code reports each chunk through AppendFlowSize,
 * which can start the threads and returns the delay. One thread computes the overall speed each
 * second and stops the manager after a run of idle seconds; the other runs every 100 ms, first
 * deriving the limit from measured speed, then nudging the delay. All state is static and shared
 * by callers and both threads.
 */
using System;
using System.Threading;
using UnityEngine;

public static class RatelimitingMgr
{
    /// <summary>
    /// Sampling period of the speed thread, step of the idle count and ceiling for the delay.
    /// </summary>
    const int c_inv_time = 1000;

    #region info
    static bool _g_is_start = false;
    static int _g_close_inv_time = 0;
    static bool _isInit = false;

    static Thread _g_thread = null;
    static Thread _g_limit_thread = null;
    static UInt64 _g_flow_count = 0;
    static UInt64 _g_flow_limit_count = 0;
    // Guards the two counters, which download threads add to while the measuring threads read and
    // reset them.
    static readonly object _g_flow_lock = new object();

    static double _g_flow_all_count = 0;
    static double _g_time_continued = 0;
    static double _g_time_all_continued = 0;
    static double _g_time_limit_continued = 0;

    static double _g_max_speed = 0;

    static DateTime _g_last_time;
    static DateTime _g_last_limit_time;
    #endregion

    #region LimitingSpeed
    static double _g_limit_speed;
    static int _g_limit_inv_time = 0;
    /// <summary>
    /// While this is not negative, the limit thread sets G_LimitSpeed from measured speed instead
    /// of adjusting the delay.
    /// </summary>
    static int _g_start_limit_speed_delay = 5000;
    static public bool G_NeedLimit_Speed = false;

    /// <summary>
    /// 设置开始的时候缓冲
    /// </summary>
    /// <param name="speed"></param>
    static public void SetLimitSpeed(int speed)
    {
        // A negative delay skips that calibration, so the given speed is used from the first tick.
        _g_start_limit_speed_delay = -1;
        G_LimitSpeed = speed;
        G_NeedLimit_Speed = true;
    }

    static public int G_LimitSpeed { get; set; }
    #endregion

    #region old
    static int _g_retain_speed = 0;
    static bool _g_open_limit = true;


    static public double G_DownLoad_Speed { get; private set; }
    static public int G_Limit_Inv_Time
    {
        get
        {
            return _g_limit_inv_time > 0 ? _g_limit_inv_time : 1;
        }
    }

    static public void Start()
    {
        if(!_g_is_start)
        {
            if(!_isInit)
            {
                _isInit = true;
                // The GameConfig values are read only on the first Start; later Starts reuse them.
                _g_retain_speed = GameConfig.GetInt("downloadsp", 50);
                _g_open_limit = GameConfig.GetBool("downopenlimit", true);
            }

            if(_g_open_limit)
            {
                try
                {
                    _g_flow_count = 0;
                    _g_flow_limit_count = 0;
                    _g_is_start = true;
                    
                    _g_thread = new Thread(new ParameterizedThreadStart(OnThreadUpdate));
                    _g_limit_thread = new Thread(new ParameterizedThreadStart(OnThreadUpdateLimit));
                    _g_thread.Start();
                    _g_limit_thread.Start();
                }
                catch(Exception)
                {
                    
                }
            }
        }
    }

    static public void Stop(bool limit = false)
    {
        _g_is_start = false;
        _g_thread = null;
        _g_flow_count = 0;
        _g_time_continued = 0;
        G_DownLoad_Speed = 0;
        G_LimitSpeed = 0;

        _g_flow_all_count = 0;
        _g_time_all_continued = 0;
        _g_limit_inv_time = 0;
        // Restores the 5 s calibration, so a restarted manager derives a new limit even after
        // SetLimitSpeed, whose value was zeroed above.
        _g_start_limit_speed_delay = c_inv_time * 5;
        // A restarted manager counts its 10 s of idle from zero again.
        _g_close_inv_time = 0;

        // Stop(true) also turns limiting off, so later Starts create no threads until ToggleLimit
        // turns it back on.
        if (limit)
            _g_open_limit = false;
    }
    #endregion

    static void OnThreadUpdate(object args)
    {
        _g_last_time = DateTime.Now;
        _g_flow_count = 0;
        while (_g_is_start)
        {
            Thread.Sleep(c_inv_time);
            try
            {
                _g_time_continued = (DateTime.Now - _g_last_time).TotalSeconds;
                lock (_g_flow_lock)
                {
                    // Counted flow divided by elapsed seconds and by 1024; 2,097,152 counted over
                    // 1.0 s gives 2048.
                    G_DownLoad_Speed =(_g_flow_count / _g_time_continued) / 1024.0F;
                    _g_flow_all_count += _g_flow_count;
                    _g_time_all_continued += _g_time_continued;

                    _g_flow_count = 0;
                }
                _g_last_time = DateTime.Now;

                _g_max_speed = _g_flow_all_count / _g_time_all_continued;
                if(G_DownLoad_Speed <= 0)
                {
                    // The idle count grows 1000 per zero-speed sample and is tested before it
                    // grows, so the twelfth idle second in a row calls Stop and both loops end.
                    if (_g_close_inv_time > 10 * 1000)
                        Stop();
                    else
                        _g_close_inv_time += c_inv_time;
                }
                else
                {
                    _g_close_inv_time = 0;
                }
            }
            catch(Exception e)
            {
                LogForThread.DebugLogException(e);
            }
        }
    }

    static void OnThreadUpdateLimit(object args)
    {
        _g_last_limit_time = DateTime.Now;
        _g_flow_limit_count = 0;
        while (_g_is_start)
        {
            Thread.Sleep(100);
            try
            {
                _g_time_limit_continued = (DateTime.Now - _g_last_limit_time).TotalSeconds;

                if (_g_start_limit_speed_delay < 0)
                {
                    if (G_LimitSpeed > 0)
                    {
                        lock (_g_flow_lock)
                        {
                            _g_limit_speed = (_g_flow_limit_count / _g_time_limit_continued) / 1024.0F;
                            _g_flow_limit_count = 0;
                        }

                        // Above the limit the delay grows by 1 per tick up to 1000; more than 10
                        // below it, it shrinks by 1 but not under 1; in between it holds.
                        if (_g_limit_speed > G_LimitSpeed && _g_limit_inv_time < c_inv_time)
                            _g_limit_inv_time++;
                        else if (_g_limit_speed < G_LimitSpeed - 10 && _g_limit_inv_time >= 2)
                            _g_limit_inv_time--;
                    }
                }
                else
                {
                    _g_start_limit_speed_delay -= 100;
                    double speed = G_DownLoad_Speed;
                    // Keeps a margin of _g_retain_speed (default 50): 200 measured gives a limit
                    // of 150, while 40 measured gives 80 % of it, 32.
                    if (speed < _g_retain_speed)
                        G_LimitSpeed = (int)(speed * 0.8);
                    else
                        G_LimitSpeed = (int)(speed - _g_retain_speed);
                }
                _g_last_limit_time = DateTime.Now;
            }
            catch (Exception e)
            {
                LogForThread.DebugLogException(e);
            }
        }
    }

    //返回 延迟时间(毫秒)
    static public int AppendFlowSize(UInt64 size)
    {  
        // Reports only start the threads once a limit has been requested; otherwise they are
        // dropped until Start runs.
        if (!_g_is_start && G_NeedLimit_Speed)
            Start();
        
        if(_g_is_start)
        {
            lock (_g_flow_lock)
            {
                _g_flow_count += size;
                _g_flow_limit_count += size;
            }
        }
        return (G_NeedLimit_Speed && _g_open_limit) ? G_Limit_Inv_Time : 1;
    }

    static public void ToggleLimit(bool? state)
    {
        if (!state.HasValue)
            _g_open_limit = !_g_open_limit;
        else
            _g_open_limit = state.Value;
    }
}
