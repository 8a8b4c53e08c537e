Shader "OBVORIO/SunShadowSolid" { }
