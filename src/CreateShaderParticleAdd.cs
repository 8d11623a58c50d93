/*
 * Gives a particle system or plain renderer its own additive material whose render queue is
 * shifted by m_depth, so its draw order among transparent objects can be tuned. Start finds the
 * renderer and calls CreateShader. CreateShader reuses a shader already registered under a
 * depth-suffixed name, or else compiles one from source text, then pushes the stored colours and
 * textures onto the material. Update watches for m_depth changing, copies the material's current
 * values back into the fields and rebuilds. The material belongs to this component and is
 * destroyed with it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateShaderParticleAdd : MonoBehaviour
{
    public bool m_isParticle;

    public int m_depth;

    public Texture m_particleTexture;
    public Texture m_mask;

    public Color m_alpha = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    public Color m_color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    #region private members and methods.

    /// <summary>
    /// Depth last applied to the material; Update compares it with m_depth to detect a change.
    /// </summary>
    private int m_currentDepth;

    private Renderer m_render;

    private Material m_material;

    private const string m_shaderShader = "Shader \"MyMobile/Particles/ParticleAdd Diff";
    private const string m_shaderProperties =
            "{ \nProperties {\n\t_Alpha (\"Alpha\", Color) = (0.5,0.5,0.5,0.5)\n\t" +
            "_Color (\"Color\", Color) = (1,1,1,1)\n\t" +
            "_MainTex (\"Particle Texture\", 2D) = \"white\" {}\n\t" +
            "_MaskTex (\"Mask\",2D) = \"white\" {} \n}";
    private const string m_shaderName = "MyMobile/Particles/ParticleAdd Diff";
    /// <summary>
    /// The Queue tag is split across these two strings so the depth offset can be inserted right
    /// after "Transparent", e.g. Transparent+3.
    /// </summary>
    private string m_shaderSubShaderUp = "\nSubShader {\n\tTags { \"Queue\"=\"Transparent";
    private string m_shaderSubShaderDown = "\"IgnoreProjector\"=\"True\" " +
                                "\"RenderType\"=\"Transparent\" } \n\t" +
                                "usepass \"MyMobile/Particles/ParticleAdd/PADD\" \n} \n}";
    #endregion



    #region MonoBehaviour functions.

    private void Start()
    {
        // In particle mode a ParticleSystem must be on the same object, or the component disables
        // itself.
        if (m_isParticle)
        {
            if (GetComponent<ParticleSystem>() == null)
            {
                this.enabled = false;
                return;
            }

            m_render = GetComponent<ParticleSystem>().GetComponent<Renderer>();
        }
        else
        {
            m_render = GetComponent<Renderer>();
        }

        if (m_render == null)
        {
            this.enabled = false;
            return;
        }

        CreateShader();

        // Stored after CreateShader, which clamps m_depth, so the clamped value is what later
        // frames compare against.
        m_currentDepth = m_depth;
    }

    private void Update()
    {
        if (m_currentDepth == m_depth)
        {
            return;
        }

        Color color;
        Texture texture;

        // Values are read back before rebuilding because CreateShader reapplies the fields to the
        // material; without this step, edits made directly on the material would be lost.
        GetColor("_Alpha", out color);
        m_alpha = color;
        GetColor("_Color", out color);
        m_color = color;
        GetTexture("_MainTex", out texture);
        m_particleTexture = texture;
        GetTexture("_MaskTex", out texture);
        m_mask = texture;

        CreateShader();

        m_currentDepth = m_depth;
    } 

    private void OnDestroy()
    {
        // The material is hidden and not saved, so it is released here along with the component.
        if (m_material != null)
            Destroy(m_material);
    }

    #endregion



    #region Material functions.




    /// <summary>
    /// Create Shader Instances and reset the Material parameter values.
    /// </summary>
    private void CreateShader()
    {
        // Keeps the queue offset in -10..10; e.g. 15 becomes 10.
        m_depth = Mathf.Clamp(m_depth, -10, 10);

        //Check shader instance exist or not.
        if (CheckShaderExist())
            return;

        string shaderOffset = "";

        // Zero and positive depths need an explicit plus sign, since int.ToString only adds the
        // minus: depth 3 gives "+3", depth -4 gives "-4".
        if (m_depth >= 0)
        {
            shaderOffset = "+" + m_depth.ToString();
        }
        else
        {
            shaderOffset = m_depth.ToString();
        }

        // For depth 3 this yields a shader named "MyMobile/Particles/ParticleAdd Diff+3" with
        // Queue "Transparent+3", whose only pass is taken by UsePass from the PADD pass of the
        // ParticleAdd shader.
        string shaderString =
            m_shaderShader +
            shaderOffset +
            "\" " +
            m_shaderProperties +
            m_shaderSubShaderUp +
            shaderOffset +
            "\" " +
            m_shaderSubShaderDown;

        // The material of the previous depth is dropped; HideAndDontSave keeps it from being
        // unloaded otherwise.
        if (m_material != null)
            Destroy(m_material);
        m_material = new Material(shaderString);
        m_material.hideFlags = HideFlags.HideAndDontSave;

        m_render.material = m_material;

        ResetMaterialColor("_Alpha", m_alpha);
        ResetMaterialColor("_Color", m_color);
        ResetMaterialTexture("_MainTex", m_particleTexture);
        ResetMaterialTexture("_MaskTex", m_mask);
    }

    /// <summary>
    /// check the depth of shader exist.
    /// </summary>
    private bool CheckShaderExist()
    {
        // Looks up the base name with the raw depth appended, e.g. "MyMobile/Particles/ParticleAdd
        // Diff-4" for depth -4; a null result sends CreateShader on to compile from source.
        Shader shader = Shader.Find(m_shaderName + m_depth.ToString());

        if (shader == null)
        {
            return false;
        }

        // The first time, a new hidden material is made for the found shader; later calls only
        // swap the shader on the existing material.
        if (m_material == null)
        {
            m_material = new Material(shader);
            m_material.hideFlags = HideFlags.HideAndDontSave;

            m_render.material = m_material;
        }
        else
        {
          m_render.material.shader = shader;
        }

        ResetMaterialColor("_Alpha", m_alpha);
        ResetMaterialColor("_Color", m_color);
        ResetMaterialTexture("_MainTex", m_particleTexture);
        ResetMaterialTexture("_MaskTex", m_mask);

        return true;
    }

    /// <summary>
    /// reset the material color parameter.
    /// </summary>
    /// <param name="paramName"> parameter's name </param>
    /// <param name="color">coresponding color</param>
    private void ResetMaterialColor(string paramName, Color color)
    {
        m_render.material.SetColor(paramName, color);
    }

    /// <summary>
    /// reset the material texture parameter.
    /// </summary>
    /// <param name="paramName"> parameter's name </param>
    /// <param name="texture">coresponding texture</param>
    private void ResetMaterialTexture(string paramName, Texture texture)
    {
        m_render.material.SetTexture(paramName, texture);
    }

    /// <summary>
    /// get the material color parameter.
    /// </summary>
    /// <param name="paramName">parameter's name.</param>
    /// <param name="color">coresponding color.</param>
    private void GetColor(string paramName, out Color color)
    {
        color = m_render.material.GetColor(paramName);
    }

    /// <summary>
    /// get the material texture parameter.
    /// </summary>
    /// <param name="paramName">parameter's name.</param>
    /// <param name="texture">coresponding texture.</param>
    private void GetTexture(string paramName, out Texture texture)
    {
        texture = m_render.material.GetTexture(paramName);
    }

    #endregion
}
