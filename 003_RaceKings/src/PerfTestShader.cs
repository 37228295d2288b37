// Shaders of the PerfTest scene, found as "PerfTest/<name>".
public enum PerfTestShader
{
	Unlit,
	VertexLit,
	Diffuse,
	Specular,
}
