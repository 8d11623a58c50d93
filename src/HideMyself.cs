/*
 * After DelayTime seconds from Start, hides either the direct children or this whole object once,
 * as chosen by _state; a DelayTime of -1 means never.
 */
using UnityEngine;

public class HideMyself : MonoBehaviour
{
    public float DelayTime = -1;
    public eHideMySelfState _state =  eHideMySelfState.MeAndChildren;

    private float _startTime = 0;

    void Start()
    {
        _startTime = Time.time;
    }

    void Update()
    {
        if(-1 == DelayTime)
        {
            return;
        }

        if(Time.time - _startTime >= DelayTime )
        {
            switch(_state)
            {
                case eHideMySelfState.ChildrenOnly:
                    {
                        SetChildActive(transform ,false );
                    }
                    break;
                case eHideMySelfState.MeAndChildren:
                    {
                        gameObject.SetActive(false);
                    }
                    break;
            }

            // Resetting to -1 makes the hide happen only once, because the check at the top skips
            // all later frames.
            DelayTime = -1;
        }


    }

    //------------------------------------

    private void SetChildActive( Transform target  ,bool active )
    {
        // Only direct children are switched off; grandchildren keep their own active flags but are
        // hidden through their parent.
        int count = target.childCount;

        for(int i = 0 ; i < count ; i++)
        {
            target.GetChild(i).gameObject.SetActive(active);
        }

        return ;
    }
}
