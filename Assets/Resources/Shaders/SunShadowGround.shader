Shader "OBVORIO/SunShadowGround" { }
