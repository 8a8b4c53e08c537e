Shader "OBVORIO/Greyscale" { }
