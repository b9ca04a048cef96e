<?xml version="1.0" encoding="UTF-8"?>
<!-- Cadena original del CFDI 3.3 (Anexo 20) y del complemento de Nómina 1.2. Los demás complementos
     dan sus atributos en el orden del documento; el TimbreFiscalDigital y la Addenda no dan nada. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:cfdi="http://www.sat.gob.mx/cfd/3" xmlns:nomina12="http://www.sat.gob.mx/nomina12" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="/">|<xsl:apply-templates select="/cfdi:Comprobante"/>||</xsl:template>
  <xsl:template match="@*">|<xsl:value-of select="normalize-space(.)"/></xsl:template>
  <xsl:template match="*">
    <xsl:apply-templates select="@*[namespace-uri() = '']"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="tfd:TimbreFiscalDigital"/>
  <xsl:template match="cfdi:Comprobante">
    <xsl:apply-templates select="@Version"/>
    <xsl:apply-templates select="@Serie"/>
    <xsl:apply-templates select="@Folio"/>
    <xsl:apply-templates select="@Fecha"/>
    <xsl:apply-templates select="@FormaPago"/>
    <xsl:apply-templates select="@NoCertificado"/>
    <xsl:apply-templates select="@CondicionesDePago"/>
    <xsl:apply-templates select="@SubTotal"/>
    <xsl:apply-templates select="@Descuento"/>
    <xsl:apply-templates select="@Moneda"/>
    <xsl:apply-templates select="@TipoCambio"/>
    <xsl:apply-templates select="@Total"/>
    <xsl:apply-templates select="@TipoDeComprobante"/>
    <xsl:apply-templates select="@MetodoPago"/>
    <xsl:apply-templates select="@LugarExpedicion"/>
    <xsl:apply-templates select="@Confirmacion"/>
    <xsl:apply-templates select="cfdi:CfdiRelacionados"/>
    <xsl:apply-templates select="cfdi:Emisor"/>
    <xsl:apply-templates select="cfdi:Receptor"/>
    <xsl:apply-templates select="cfdi:Conceptos/cfdi:Concepto"/>
    <xsl:apply-templates select="cfdi:Impuestos"/>
    <xsl:apply-templates select="cfdi:Complemento/*"/>
  </xsl:template>
  <xsl:template match="cfdi:CfdiRelacionados">
    <xsl:apply-templates select="@TipoRelacion"/>
    <xsl:for-each select="cfdi:CfdiRelacionado"><xsl:apply-templates select="@UUID"/></xsl:for-each>
  </xsl:template>
  <xsl:template match="cfdi:Emisor">
    <xsl:apply-templates select="@Rfc"/>
    <xsl:apply-templates select="@Nombre"/>
    <xsl:apply-templates select="@RegimenFiscal"/>
  </xsl:template>
  <xsl:template match="cfdi:Receptor">
    <xsl:apply-templates select="@Rfc"/>
    <xsl:apply-templates select="@Nombre"/>
    <xsl:apply-templates select="@ResidenciaFiscal"/>
    <xsl:apply-templates select="@NumRegIdTrib"/>
    <xsl:apply-templates select="@UsoCFDI"/>
  </xsl:template>
  <xsl:template match="cfdi:Concepto">
    <xsl:apply-templates select="@ClaveProdServ"/>
    <xsl:apply-templates select="@NoIdentificacion"/>
    <xsl:apply-templates select="@Cantidad"/>
    <xsl:apply-templates select="@ClaveUnidad"/>
    <xsl:apply-templates select="@Unidad"/>
    <xsl:apply-templates select="@Descripcion"/>
    <xsl:apply-templates select="@ValorUnitario"/>
    <xsl:apply-templates select="@Importe"/>
    <xsl:apply-templates select="@Descuento"/>
    <xsl:apply-templates select="cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado"/>
    <xsl:apply-templates select="cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion"/>
    <xsl:apply-templates select="cfdi:InformacionAduanera"/>
    <xsl:apply-templates select="cfdi:CuentaPredial"/>
    <xsl:apply-templates select="cfdi:ComplementoConcepto/*"/>
    <xsl:apply-templates select="cfdi:Parte"/>
  </xsl:template>
  <xsl:template match="cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado">
    <xsl:apply-templates select="@Base"/>
    <xsl:apply-templates select="@Impuesto"/>
    <xsl:apply-templates select="@TipoFactor"/>
    <xsl:apply-templates select="@TasaOCuota"/>
    <xsl:apply-templates select="@Importe"/>
  </xsl:template>
  <xsl:template match="cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion">
    <xsl:apply-templates select="@Base"/>
    <xsl:apply-templates select="@Impuesto"/>
    <xsl:apply-templates select="@TipoFactor"/>
    <xsl:apply-templates select="@TasaOCuota"/>
    <xsl:apply-templates select="@Importe"/>
  </xsl:template>
  <xsl:template match="cfdi:InformacionAduanera">
    <xsl:apply-templates select="@NumeroPedimento"/>
  </xsl:template>
  <xsl:template match="cfdi:CuentaPredial">
    <xsl:apply-templates select="@Numero"/>
  </xsl:template>
  <xsl:template match="cfdi:Parte">
    <xsl:apply-templates select="@ClaveProdServ"/>
    <xsl:apply-templates select="@NoIdentificacion"/>
    <xsl:apply-templates select="@Cantidad"/>
    <xsl:apply-templates select="@Unidad"/>
    <xsl:apply-templates select="@Descripcion"/>
    <xsl:apply-templates select="@ValorUnitario"/>
    <xsl:apply-templates select="@Importe"/>
    <xsl:apply-templates select="cfdi:InformacionAduanera"/>
  </xsl:template>
  <xsl:template match="cfdi:Comprobante/cfdi:Impuestos">
    
    <xsl:apply-templates select="cfdi:Retenciones/cfdi:Retencion"/>
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:apply-templates select="cfdi:Traslados/cfdi:Traslado"/>
    <xsl:apply-templates select="@TotalImpuestosTrasladados"/>
  </xsl:template>
  <xsl:template match="cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion">
    <xsl:apply-templates select="@Impuesto"/>
    <xsl:apply-templates select="@Importe"/>
  </xsl:template>
  <xsl:template match="cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado">
    <xsl:apply-templates select="@Impuesto"/>
    <xsl:apply-templates select="@TipoFactor"/>
    <xsl:apply-templates select="@TasaOCuota"/>
    <xsl:apply-templates select="@Importe"/>
  </xsl:template>
  <xsl:template match="nomina12:Nomina">
    <xsl:apply-templates select="@Version"/>
    <xsl:apply-templates select="@TipoNomina"/>
    <xsl:apply-templates select="@FechaPago"/>
    <xsl:apply-templates select="@FechaInicialPago"/>
    <xsl:apply-templates select="@FechaFinalPago"/>
    <xsl:apply-templates select="@NumDiasPagados"/>
    <xsl:apply-templates select="@TotalPercepciones"/>
    <xsl:apply-templates select="@TotalDeducciones"/>
    <xsl:apply-templates select="@TotalOtrosPagos"/>
    <xsl:apply-templates select="nomina12:Emisor"/>
    <xsl:apply-templates select="nomina12:Receptor"/>
    <xsl:apply-templates select="nomina12:Percepciones"/>
    <xsl:apply-templates select="nomina12:Deducciones"/>
    <xsl:apply-templates select="nomina12:OtrosPagos/nomina12:OtroPago"/>
    <xsl:apply-templates select="nomina12:Incapacidades/nomina12:Incapacidad"/>
  </xsl:template>
  <xsl:template match="nomina12:Emisor">
    <xsl:apply-templates select="@Curp"/>
    <xsl:apply-templates select="@RegistroPatronal"/>
    <xsl:apply-templates select="@RfcPatronOrigen"/>
    <xsl:apply-templates select="nomina12:EntidadSNCF"/>
  </xsl:template>
  <xsl:template match="nomina12:EntidadSNCF">
    <xsl:apply-templates select="@OrigenRecurso"/>
    <xsl:apply-templates select="@MontoRecursoPropio"/>
  </xsl:template>
  <xsl:template match="nomina12:Receptor">
    <xsl:apply-templates select="@Curp"/>
    <xsl:apply-templates select="@NumSeguridadSocial"/>
    <xsl:apply-templates select="@FechaInicioRelLaboral"/>
    <xsl:apply-templates select="@Antigüedad"/>
    <xsl:apply-templates select="@TipoContrato"/>
    <xsl:apply-templates select="@Sindicalizado"/>
    <xsl:apply-templates select="@TipoJornada"/>
    <xsl:apply-templates select="@TipoRegimen"/>
    <xsl:apply-templates select="@NumEmpleado"/>
    <xsl:apply-templates select="@Departamento"/>
    <xsl:apply-templates select="@Puesto"/>
    <xsl:apply-templates select="@RiesgoPuesto"/>
    <xsl:apply-templates select="@PeriodicidadPago"/>
    <xsl:apply-templates select="@Banco"/>
    <xsl:apply-templates select="@CuentaBancaria"/>
    <xsl:apply-templates select="@SalarioBaseCotApor"/>
    <xsl:apply-templates select="@SalarioDiarioIntegrado"/>
    <xsl:apply-templates select="@ClaveEntFed"/>
    <xsl:apply-templates select="nomina12:SubContratacion"/>
  </xsl:template>
  <xsl:template match="nomina12:SubContratacion">
    <xsl:apply-templates select="@RfcLabora"/>
    <xsl:apply-templates select="@PorcentajeTiempo"/>
  </xsl:template>
  <xsl:template match="nomina12:Percepciones">
    <xsl:apply-templates select="@TotalSueldos"/>
    <xsl:apply-templates select="@TotalSeparacionIndemnizacion"/>
    <xsl:apply-templates select="@TotalJubilacionPensionRetiro"/>
    <xsl:apply-templates select="@TotalGravado"/>
    <xsl:apply-templates select="@TotalExento"/>
    <xsl:apply-templates select="nomina12:Percepcion"/>
    <xsl:apply-templates select="nomina12:JubilacionPensionRetiro"/>
    <xsl:apply-templates select="nomina12:SeparacionIndemnizacion"/>
  </xsl:template>
  <xsl:template match="nomina12:Percepcion">
    <xsl:apply-templates select="@TipoPercepcion"/>
    <xsl:apply-templates select="@Clave"/>
    <xsl:apply-templates select="@Concepto"/>
    <xsl:apply-templates select="@ImporteGravado"/>
    <xsl:apply-templates select="@ImporteExento"/>
    <xsl:apply-templates select="nomina12:AccionesOTitulos"/>
    <xsl:apply-templates select="nomina12:HorasExtra"/>
  </xsl:template>
  <xsl:template match="nomina12:AccionesOTitulos">
    <xsl:apply-templates select="@ValorMercado"/>
    <xsl:apply-templates select="@PrecioAlOtorgarse"/>
  </xsl:template>
  <xsl:template match="nomina12:HorasExtra">
    <xsl:apply-templates select="@Dias"/>
    <xsl:apply-templates select="@TipoHoras"/>
    <xsl:apply-templates select="@HorasExtra"/>
    <xsl:apply-templates select="@ImportePagado"/>
  </xsl:template>
  <xsl:template match="nomina12:JubilacionPensionRetiro">
    <xsl:apply-templates select="@TotalUnaExhibicion"/>
    <xsl:apply-templates select="@TotalParcialidad"/>
    <xsl:apply-templates select="@MontoDiario"/>
    <xsl:apply-templates select="@IngresoAcumulable"/>
    <xsl:apply-templates select="@IngresoNoAcumulable"/>
  </xsl:template>
  <xsl:template match="nomina12:SeparacionIndemnizacion">
    <xsl:apply-templates select="@TotalPagado"/>
    <xsl:apply-templates select="@NumAñosServicio"/>
    <xsl:apply-templates select="@UltimoSueldoMensOrd"/>
    <xsl:apply-templates select="@IngresoAcumulable"/>
    <xsl:apply-templates select="@IngresoNoAcumulable"/>
  </xsl:template>
  <xsl:template match="nomina12:Deducciones">
    <xsl:apply-templates select="@TotalOtrasDeducciones"/>
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:apply-templates select="nomina12:Deduccion"/>
  </xsl:template>
  <xsl:template match="nomina12:Deduccion">
    <xsl:apply-templates select="@TipoDeduccion"/>
    <xsl:apply-templates select="@Clave"/>
    <xsl:apply-templates select="@Concepto"/>
    <xsl:apply-templates select="@Importe"/>
  </xsl:template>
  <xsl:template match="nomina12:OtroPago">
    <xsl:apply-templates select="@TipoOtroPago"/>
    <xsl:apply-templates select="@Clave"/>
    <xsl:apply-templates select="@Concepto"/>
    <xsl:apply-templates select="@Importe"/>
    <xsl:apply-templates select="nomina12:SubsidioAlEmpleo"/>
    <xsl:apply-templates select="nomina12:CompensacionSaldosAFavor"/>
  </xsl:template>
  <xsl:template match="nomina12:SubsidioAlEmpleo">
    <xsl:apply-templates select="@SubsidioCausado"/>
  </xsl:template>
  <xsl:template match="nomina12:CompensacionSaldosAFavor">
    <xsl:apply-templates select="@SaldoAFavor"/>
    <xsl:apply-templates select="@Año"/>
    <xsl:apply-templates select="@RemanenteSalFav"/>
  </xsl:template>
  <xsl:template match="nomina12:Incapacidad">
    <xsl:apply-templates select="@DiasIncapacidad"/>
    <xsl:apply-templates select="@TipoIncapacidad"/>
    <xsl:apply-templates select="@ImporteMonetario"/>
  </xsl:template>
</xsl:stylesheet>
