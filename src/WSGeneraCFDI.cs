namespace CYVEVIK.WSGeneraCFDI
{
	/// <summary>
	/// Datos de una cancelación; GeneraCFDI sólo guarda una instancia.
	/// </summary>
	public struct StructCancel
	{
	}
}
