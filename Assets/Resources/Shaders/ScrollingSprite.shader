Shader "OBVORIO/ScrollingSprite" { }
