Shader "OBVORIO/SunShadowWall" { }
