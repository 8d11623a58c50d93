/*
 * Plays a sprite sheet by copying one cell at a time into a small texture on this object's
 * material, optionally taking each cell's alpha from a second texture of the same size. Start
 * hides the renderer, sizes the cell texture and starts UpdateTex, a coroutine that waits
 * mStartTime and then shows a new cell every changeInterval seconds through SetTilingTex. When
 * LoopTimes is -1 it loops forever; otherwise it ends after LoopTimes passes and, if
 * isDestroyMyself is set, destroys the game object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
public class TextureUVAnimation : MonoBehaviour {
    public bool isDestroyMyself = true;

    public Texture2D mBack;//闪烁效果
    public Texture2D mTex;//播放的贴图
    public int LoopTimes = 1;//-1无限 >0次数
    private int mLoopCount;
    public float mStartTime;//播放延迟时间

    public int mTilingsX = 1;//贴图横向块数
    public int mTilingsY = 1;//贴图纵向块数
    private int mTilingsCount; //贴图总块数
    public float changeInterval = 1f;//切换间隔时间
    private int mTilingsClick; //贴图每块计数
    private int mTilingWidthPix; //贴图宽度
    private int mTilingHeightPix;//贴图高度
    private Texture2D mTargetTex;

    private Material mMat;
    private MeshRenderer mMR;
    private void Start()
    {
        mMR = GetComponent<MeshRenderer>();
        mMat = mMR.material;

        if (mMat == null)
        {
            Debug.LogError("mMat == null  fuckin fatal error !!!");
            enabled = false;
            return;
        }


        if (mTex == null)
        {
            Debug.LogError("fatal error  no texture");
            enabled = false;
            return;
        }
        mMR.enabled = false;
        // Holds the last cell index, not the count: a 3 by 2 sheet gives 5, and the playback index
        // wraps once it passes this.
        mTilingsCount = mTilingsX * mTilingsY - 1;
        mTilingWidthPix = mTex.width / mTilingsX;
        mTilingHeightPix = mTex.height / mTilingsY;
        mTargetTex = new Texture2D(mTilingWidthPix, mTilingHeightPix);//贴图块大小

        StartCoroutine(UpdateTex());


    }

    IEnumerator UpdateTex()//逐帧修改贴图
    {

        yield return new WaitForSeconds(mStartTime);
        if(LoopTimes == -1)
        {
            while (true)
            {
                yield return new WaitForSeconds(changeInterval);
                mMR.enabled = true;
                SetTilingTex(mTilingsClick);
                // Wraps to cell 0 after the last cell; this branch never ends, so the counted loop
                // below runs only for other LoopTimes values.
                mTilingsClick = (mTilingsClick + 1 > mTilingsCount) ? 0 : mTilingsClick + 1;
            }
        }

        while(mLoopCount < LoopTimes)
        {
            yield return new WaitForSeconds(changeInterval);
            mMR.enabled = true;
            SetTilingTex(mTilingsClick);
            mTilingsClick++;//每次切换下一张贴图
            if (mTilingsClick > mTilingsCount)
            {
                mTilingsClick = 0;
                    mLoopCount ++;
                    // Once the count reaches LoopTimes the while condition fails, so the coroutine
                    // ends here; 2 passes of 4 cells show 8 cells in all.
                    if (mLoopCount >= LoopTimes)
                    {
                        StopCoroutine("UpdateTex");
                        if (isDestroyMyself)
                        {
                            Destroy(gameObject);
                        }
                    }     
            }
        }



    }
    void SetTilingTex(int index)
    {
        int row = index / mTilingsX;
        // Cells are numbered row by row from the top-left, and y flips the row because texture
        // pixels count from the bottom: on a 256-high sheet with 4 rows, index 0 reads from y =
        // 192.
        float x = index % mTilingsX * 1.0f / mTilingsX *mTex.width;
        float y = mTex.height - mTilingHeightPix - row * 1.0f / mTilingsY * mTex.height;
        Color[] frontTexCor = mTex.GetPixels((int)x, (int)y, mTilingWidthPix, mTilingHeightPix);
        if (mBack != null)
        {
            if (mBack.width == mTex.width && mBack.height == mTex.height)
            {
                Color[] backTexCor = mBack.GetPixels((int)x, (int)y, mTilingWidthPix, mTilingHeightPix);
                for (int count = 0; count < frontTexCor.Length; count++)
                {
                    // Only alpha comes from mBack, read from the same rectangle; the colour stays
                    // as it is in mTex.
                    frontTexCor[count].a = backTexCor[count].a;
                }
            }
            else
            {
                Debug.LogError("BackTexture's size is not equal FrontTexture!");
            }
        }
        mTargetTex.SetPixels(0, 0, mTilingWidthPix, mTilingHeightPix, frontTexCor);//可以避免频繁读取内存
        mTargetTex.Apply();
        mMat.mainTexture = mTargetTex;


    }

    // The cell texture made in Start goes with this component.
    void OnDestroy()
    {
        if (mTargetTex != null)
            Destroy(mTargetTex);
    }
}
