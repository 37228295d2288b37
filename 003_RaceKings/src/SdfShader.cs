// The signed distance field test shaders, in the order of the shader menu.
public enum SdfShader
{
	Raw,
	RawOutline,
	Alpha,
	Outline,
	Shadow,
	Texturing,
}
