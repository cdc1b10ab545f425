<?xml version="1.0" encoding="utf-8"?>
<!-- The default x.doc style: renders the <x.member> element that HelpDocumenter.RenderHtml builds. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:param name="csspath" />

  <xsl:template match="/x.member">
    <html>
      <head>
        <link rel="stylesheet" type="text/css" href="{$csspath}" />
      </head>
      <body>
        <xsl:apply-templates />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="x.nodoc">
    <p class="info">No documentation comment at the caret.</p>
  </xsl:template>

  <xsl:template match="x.invaliddoc">
    <p class="info"><xsl:value-of select="." /></p>
  </xsl:template>

  <xsl:template match="x.error">
    <p class="error"><xsl:value-of select="." /></p>
  </xsl:template>

  <xsl:template match="summary | remarks | returns | value | example">
    <h3><xsl:value-of select="translate(substring(name(), 1, 1), 'srve', 'SRVE')" /><xsl:value-of select="substring(name(), 2)" /></h3>
    <div><xsl:apply-templates /></div>
  </xsl:template>

  <xsl:template match="param | typeparam | exception">
    <xsl:if test="not(preceding-sibling::*[name() = name(current())])">
      <h3>
        <xsl:choose>
          <xsl:when test="self::param">Parameters</xsl:when>
          <xsl:when test="self::typeparam">Type Parameters</xsl:when>
          <xsl:otherwise>Exceptions</xsl:otherwise>
        </xsl:choose>
      </h3>
    </xsl:if>
    <dl>
      <dt><xsl:value-of select="@name | @cref" /></dt>
      <dd><xsl:apply-templates /></dd>
    </dl>
  </xsl:template>

  <xsl:template match="code">
    <pre><xsl:value-of select="." /></pre>
  </xsl:template>

  <xsl:template match="c">
    <code><xsl:apply-templates /></code>
  </xsl:template>

  <xsl:template match="para">
    <p><xsl:apply-templates /></p>
  </xsl:template>

  <xsl:template match="see | seealso">
    <a class="see">
      <xsl:choose>
        <xsl:when test="normalize-space(.)"><xsl:apply-templates /></xsl:when>
        <xsl:otherwise><xsl:value-of select="@cref | @langword | @href" /></xsl:otherwise>
      </xsl:choose>
    </a>
  </xsl:template>

  <xsl:template match="paramref | typeparamref">
    <i><xsl:value-of select="@name" /></i>
  </xsl:template>

  <xsl:template match="list">
    <xsl:choose>
      <xsl:when test="@type = 'number'"><ol><xsl:apply-templates select="item" /></ol></xsl:when>
      <xsl:otherwise><ul><xsl:apply-templates select="item" /></ul></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="item">
    <li>
      <xsl:if test="term"><b><xsl:apply-templates select="term" /></b><xsl:if test="description"> - </xsl:if></xsl:if>
      <xsl:apply-templates select="description" />
      <xsl:if test="not(term | description)"><xsl:apply-templates /></xsl:if>
    </li>
  </xsl:template>
</xsl:stylesheet>
