/*
 * Plays the cells of a grid-packed texture in sequence on this object's material, either by
 * copying each cell into its own texture (pixel) or by scaling and offsetting the main-texture UVs
 * (uvOffset). Start checks the setup, builds the cells and the play order through InitStruct, and
 * hides the object. Each Update runs UseFrame or UseTime, which wait out a delay, show the object
 * and call NextTexture every m_spaceFrame Updates until the loops are done and m_stop is set.
 */
using UnityEngine;

public class ReadArrayTexture : MonoBehaviour 
{
    public enum Mode
    {
        pixel,
        uvOffset
    }

    public enum ReadOrder
    {
        L2R,
        R2L,
        U2D,
        D2U
    }

    public Mode m_mode = Mode.pixel;
    public ReadOrder m_readOrder = ReadOrder.L2R;

    /// <summary>
    /// Number of passes through the sequence; Start raises values below 1 to 1, so there is no
    /// endless mode.
    /// </summary>
    public int m_loopNum = 1;
    private int m_curLoopNum;

    /// <summary>
    /// A position in the play order, not a cell number, where each loop begins and to which it
    /// wraps; Start caps it at the last position.
    /// </summary>
    public int m_startIndex = 0;

    public bool m_useFrame = true;
    public int m_delayTime = 0;
    public float m_delaySecond = 0;
    private float m_curRunTime = 0;
    private int m_curRunFrame = 0;

    public int m_row = 1;
    public int m_column = 1;
    private int m_frame = 1;
    public int m_spaceFrame = 1;

    public Texture2D m_targetTex;
    /// <summary>
    /// Play order: slot k holds the number of the cell shown k-th, with cells numbered row by row
    /// from the top-left.
    /// </summary>
    int[] m_pixelsIndex;
    Texture2D[] m_tempTexture;
    Material m_material;
    int m_index;
    int m_count;

    /// <summary>
    /// UV offset of each cell's lower-left corner, used only in uvOffset mode; m_scale is one
    /// cell's share of the texture.
    /// </summary>
    Vector2[] m_pixelBlocks;
    Vector2 m_scale;
    bool m_stop;


    private bool m_onceTime = true;
    void Start()
    {
        if(m_row * m_column <= 1)
        {
            enabled = false;
            return;
        }
        if (m_targetTex == null)
        {
            enabled = false;
            return;
        }
        m_spaceFrame = m_spaceFrame < 1 ? 1 : m_spaceFrame;
      
        m_count = m_row * m_column;
        // Renderer.material gives this renderer its own material instance, so the texture and
        // colour changes below do not reach other objects sharing it.
        m_material = GetComponent<Renderer>().material;

        
        m_pixelsIndex = new int[m_count];
        if (m_mode == Mode.pixel)
        {
            m_tempTexture = new Texture2D[m_count];
        }
        else
        {
            m_pixelBlocks = new Vector2[m_count];

            m_scale.x = 1.0f / m_column;
            m_scale.y = 1.0f / m_row;

        }

        m_loopNum = m_loopNum < 1 ? 1: m_loopNum;
        m_startIndex = m_startIndex >= m_count ? (m_count - 1) : m_startIndex;
        m_index = m_startIndex;

        if (m_useFrame)
        {
            m_delayTime = m_delayTime < 0 ? 0 : m_delayTime;
        }
        else
        {
            m_delaySecond = m_delaySecond < 0 ? 0: m_delaySecond;
        }
        
        m_frame = m_spaceFrame;


        
        
        InitStruct();

        // Starts hidden through the _Color alpha; UseFrame or UseTime raise it to 1 once the delay
        // is over.
        m_alpha = 0;
        GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));


    }


    void Update()
    {
        if(m_stop)
        {
            return;
        }
        if (m_useFrame)
        {
            UseFrame();

        }
        else
        {
            UseTime();
        }
    }

    void InitStruct()
    {
        int w = m_targetTex.width;
        int h = m_targetTex.height;
        Color[] ColorArray;

        
        // Integer division drops leftover pixels: a 1000-pixel-wide sheet with 3 columns gives
        // 333-pixel cells, and the last pixel column is never read.
        int panelW = w / m_column;
        int panelH = h / m_row;


       
        for (int i = 0; i < m_row; i ++)
        {
            for(int j = 0; j < m_column; j ++)
            {
                if (m_mode == Mode.pixel)
                {
                    m_tempTexture[i * m_column + j] = new Texture2D(panelW, panelH, TextureFormat.RGBA32, false);
                    // Texture rows count from the bottom, so grid row i starts at panelH * (m_row
                    // - i - 1); with 4 rows, row 0 is read at 3 * panelH, the top strip.
                    ColorArray = m_targetTex.GetPixels(panelW * j, panelH *(m_row - i - 1), panelW, panelH);
                    m_tempTexture[i * m_column + j].SetPixels(0, 0, panelW, panelH, ColorArray);
                    m_tempTexture[i * m_column + j].Apply();
                }
                else
                {
                    // Same bottom-up flip in UV units: with 2 rows and 4 columns, cell (0, 1) gets
                    // offset (0.25, 0.5).
                    m_pixelBlocks[i * m_column + j] = new Vector2(m_scale.x * j, m_scale.y * (m_row - i - 1));
                }

                



                switch(m_readOrder)
                {
                    case ReadOrder.L2R:
                        

                        m_pixelsIndex[i * m_column + j] = i * m_column + j;
                       

                        break;
                    case ReadOrder.R2L:
                       

                        // This works out to m_count - 1 - k for slot k, the row-major order played
                        // backwards, so in a 2 by 3 grid slot 0 shows cell 5.
                        m_pixelsIndex[i * m_column + j] = (m_row - i - 1) * m_column + (m_column - j - 1);


                       
                        

                        break;
                    case ReadOrder.U2D:

                       

                        // Walks down each column before moving right: slot k maps to (k % m_row) *
                        // m_column + k / m_row, so a 2 by 3 grid plays 0, 3, 1, 4, 2, 5.
                        m_pixelsIndex[i * m_column + j] = (j + i * m_column) % m_row * m_column + (j + i * m_column) / m_row;
                       
                        break;
                    case ReadOrder.D2U:
                        // The first factor equals m_count - 1 - k, so this is the U2D order
                        // reversed: the same 2 by 3 grid plays 5, 2, 4, 1, 3, 0.
                        m_pixelsIndex[i * m_column + j] = (m_column * (m_row - i) - j - 1) % m_row * m_column + (m_column * (m_row - i) - j - 1) / m_row;
                        break;
                }

                
            }
        }

    }

    void NextTexture()
    {
        if (m_mode == Mode.pixel)
        {
            m_material.mainTexture = m_tempTexture[m_pixelsIndex[m_index]];
        }
        else
        {
            if(m_firstTime)
            {
                m_material.SetTextureScale("_MainTex", m_scale);
            }
            m_material.SetTextureOffset("_MainTex", m_pixelBlocks[m_pixelsIndex[m_index]]);

        }




        m_index++;

        // Stops after showing the start cell of the loop past the last one, hiding the object. It
        // is checked before the wrap, so a start index on the last cell stops too.
        if (m_index == m_startIndex + 1 && m_curLoopNum >= m_loopNum)
        {
            m_alpha = 0;
            GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));
            m_stop = true;
          
        }

        if (m_index >= m_count)
        {
            // Wrapping returns to the start position, not 0, so slots before m_startIndex never
            // play; with 4 cells and start 1, each loop shows slots 1, 2, 3.
            m_index = m_startIndex;
            ++m_curLoopNum;
        }




    }
    void UseFrame()
    {
        if (m_curRunFrame < m_delayTime)
        {
            if (m_alpha != 0)
            {
                m_alpha = 0;
                GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));
            }
            m_curRunFrame++;
            return;
        }
        else
        {
            if (m_alpha != 1)
            {
                m_alpha = 1;
                GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));

            }
        }

        // The first step after the delay shows the start cell at once; in uvOffset mode it also
        // puts the whole sheet on the material, since the scale and offset only select from it.
        if (m_onceTime)
        {
            if (m_mode == Mode.uvOffset)
            {
                m_material.mainTexture = m_targetTex;
            }
            NextTexture();
            m_onceTime = false;
        }
        else
        {
            // After each step m_frame restarts at 1, so with m_spaceFrame 3 a new cell appears
            // every third Update.
            if (m_frame < m_spaceFrame)
            {
                m_frame++;
            }
            else
            {
                NextTexture();
                m_frame = 1;
            }
        }



    }

    void UseTime()
    {
        if (m_curRunTime < m_delaySecond)
        {
            if (m_alpha != 0)
            {
                m_alpha = 0;
                GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));


            }
            // Only the delay is measured in seconds; the steps below are still counted in Update
            // calls through m_spaceFrame, as in UseFrame.
            m_curRunTime += Time.deltaTime;
            return;
        }
        else
        {
            if (m_alpha != 1)
            {
                m_alpha = 1;
                GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, m_alpha));

            }
        }


        if (m_onceTime)
        {
            if (m_mode == Mode.uvOffset)
            {
                m_material.mainTexture = m_targetTex;
            }
            NextTexture();
            m_onceTime = false;

        }
        else
        {
            if (m_frame < m_spaceFrame)
            {
                m_frame++;
            }
            else
            {
                NextTexture();

                m_frame = 1;
            }
        }
    }

    /// <summary>
    /// The per-cell textures of pixel mode belong to this component and go with it.
    /// </summary>
    void OnDestroy()
    {
        if (m_tempTexture == null)
            return;
        foreach (Texture2D tex in m_tempTexture)
            Destroy(tex);
    }

    void OnEnable()
    {
        // Resets the run so that re-enabling replays from the delay. On first activation this runs
        // before Start, which is why Start sets m_index and m_frame again after clamping.
        m_onceTime = true;
        m_curRunFrame = 0;
        m_curRunTime = 0;
        m_curLoopNum = 0;


        m_index = m_startIndex;
        m_frame = m_spaceFrame;

        m_stop = false;

    }


    /// <summary>
    /// The last alpha written to _Color, kept so that SetColor is only called when visibility
    /// changes.
    /// </summary>
    private float m_alpha = 1;
    private bool m_firstTime = true;
}
