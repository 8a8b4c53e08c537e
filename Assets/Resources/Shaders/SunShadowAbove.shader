Shader "OBVORIO/SunShadowAbove" { }
