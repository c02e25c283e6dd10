// Проекция двух кубмап на геометрию модели: направление из точки съёмки через mxA и mxB, смешивание по Fraction
Shader "Velvovex/CubemapProjector"
{
    Properties
    {
        cubeA ("Cubemap A", Cube) = "" {}
        cubeB ("Cubemap B", Cube) = "" {}
        Fraction ("Fraction", Range(0, 1)) = 1
        [Enum(UnityEngine.Rendering.CullMode)] _Cull ("Cull", Float) = 2
    }
    SubShader
    {
        Tags { "Queue" = "Geometry" "RenderType" = "Opaque" }
        Cull [_Cull]
        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"

            samplerCUBE cubeA;
            samplerCUBE cubeB;
            float4x4 mxA;
            float4x4 mxB;
            float Fraction;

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
                float4 p = float4(i.world, 1);
                fixed4 a = texCUBE(cubeA, mul(mxA, p).xyz);
                fixed4 b = texCUBE(cubeB, mul(mxB, p).xyz);
                return lerp(a, b, Fraction);
            }
            ENDCG
        }
    }
}
