// Кубмапа глаза на боксе вокруг глаза: направление mxA * (p - posA), прозрачность _Alpha
Shader "Velvovex/BinocularCubemapProjector"
{
    Properties
    {
        cubeA ("Cubemap", Cube) = "" {}
        posA ("Eye position", Vector) = (0, 0, 0, 0)
        _Alpha ("Alpha", Range(0, 1)) = 0
    }
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" }
        Cull Front
        ZWrite Off
        Blend SrcAlpha OneMinusSrcAlpha
        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            samplerCUBE cubeA;
            float4x4 mxA;
            float4 posA;
            float _Alpha;

            struct v2f
            {
                float4 pos : SV_POSITION;
                float3 world : TEXCOORD0;
            };

            v2f vert(appdata_base v)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(v.vertex);
                o.world = mul(unity_ObjectToWorld, v.vertex).xyz;
                return o;
            }

            fixed4 frag(v2f i) : SV_Target
            {
                fixed4 c = texCUBE(cubeA, mul((float3x3)mxA, i.world - posA.xyz));
                c.a *= _Alpha;
                return c;
            }
            ENDCG
        }
    }
}
