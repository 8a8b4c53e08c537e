Shader "OBVORIO/CharacterReflection" { }
