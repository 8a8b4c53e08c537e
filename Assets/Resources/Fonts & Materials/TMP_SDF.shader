Shader "TextMeshPro/Distance Field" { }
