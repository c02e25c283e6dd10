// Пишет только глубину, без цвета
Shader "Velvovex/ZWriteMask"
{
    SubShader
    {
        Tags { "Queue" = "Geometry-1" }
        ZWrite On
        ColorMask 0
        Pass
        {
        }
    }
}
