/*
 * Builds a standalone HTML page whose inline script draws a terrain elevation profile as SVG, with
 * optional sight lines and a visibility verdict. The host gets the page once from Construire, with
 * the display texts injected as a JSON object. It then drives the page through three script
 * functions: tracerProfil loads a new profile, tracerLigneVisee adds the sight lines for a clicked
 * point, and definirTextes swaps the texts. Every call re-renders from shared script state.
 * tracerProfil clears any active sight line, so tracerLigneVisee must be called after the profile
 * it refers to.
 */
namespace AstroCalcApp;

/// <summary>
/// Holds the page as one raw string literal. The only server-side work is substituting the texts
/// placeholder, so all drawing and visibility logic runs in the page's own script.
/// </summary>
static class GraphiqueHtml
{
    /// <summary>
    /// The chart is mirrored: screen x comes from distObservateur minus distance. For example, with
    /// distances from 0 to 1000 and no clicked point, distObservateur is 1000, so distance 1000
    /// maps to x=48 on the left and distance 0 maps to 48+230=278 on the right. The altitude axis
    /// gets 10% padding on each side, so altitudes from 100 to 200 display as 90 to 210. A zero
    /// span becomes 1, which avoids dividing by zero. The visibility check compares each profile
    /// point strictly between 0 and D with both lines, using a 0.5 m tolerance. Take a top at 110,
    /// a base at 100, and an observer at 150 with D=1000. A point at 500 with altitude 130 exceeds
    /// the green line (125 + 0.5) but not the red line (130 + 0.5), so the result is "partiel".
    /// </summary>
    private const string Modele = """

<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<style>
  html, body { margin: 0; padding: 0; height: 100%; font-family: sans-serif; background: #ffffff; overflow: hidden; }
  #conteneur { width: 100%; height: 100%; overflow: hidden; }
  svg { width: 100%; height: 100%; }
  .axe { stroke: #333; stroke-width: 1; }
  .grille { stroke: #e0e0e0; stroke-width: 1; }
  .courbe { fill: none; stroke: #1a73e8; stroke-width: 2; }
  .ligneVisee { stroke: #ff0000; stroke-width: 1; }
  .pointVisee { fill: #ff0000; }
  .ligneViseeBase { stroke: #32cd32; stroke-width: 1; }
  .pointViseeBase { fill: #32cd32; }
  .etiquette { font-size: 10px; fill: #444; }
  .titreAxe { font-size: 10px; fill: #444; font-weight: bold; }
  .message { font-size: 12px; fill: #888; text-anchor: middle; }
  .visibilite { font-size: 12px; font-weight: bold; text-anchor: middle; }
</style>
</head>
<body>
<div id="conteneur"></div>
<script>
  let dernieresDistances = [];
  let dernieresAltitudes = [];
  let derniereAltitudeObjet = null;     // sommet (P1 + hauteur)
  let derniereAltitudeObjetBase = null; // pied (P1, sans la hauteur)
  let TEXTES = __TEXTES__; // textes dans la langue choisie

  function definirTextes(textes) {
    TEXTES = textes;
    redessiner();
  }

  let ligneViseeActive = null; // { distance, altitude } ou null

  /// Reçoit un nouveau profil (fin de balayage) : mémorise les données et
  /// efface toute ligne de visée précédente (elle correspondait à l'ancien balayage).
  function tracerProfil(distancesJson, altitudesJson, altitudeObjet, altitudeObjetBase) {
    dernieresDistances = JSON.parse(distancesJson);
    dernieresAltitudes = JSON.parse(altitudesJson);
    derniereAltitudeObjet = altitudeObjet;
    derniereAltitudeObjetBase = altitudeObjetBase;
    ligneViseeActive = null;
    redessiner();
  }

  /// Appelée quand l'utilisateur clique un point jaune sur la carte : trace
  /// deux fines lignes depuis ce point jusqu'à l'objet à distance 0 — une
  /// rouge vers le sommet (P1 + hauteur), une verte vers le pied (P1 seul)
  /// — superposées à la courbe de terrain, pour voir si le relief les coupe
  /// et visualiser le champ de vision entre le bas et le haut de l'objet.
  function tracerLigneVisee(distanceCible, altitudeCible) {
    ligneViseeActive = { distance: distanceCible, altitude: altitudeCible };
    redessiner();
  }

  function redessiner() {
    const conteneur = document.getElementById('conteneur');

    if (!dernieresDistances || dernieresDistances.length === 0) {
      conteneur.innerHTML = '<svg viewBox="0 0 300 220"><text class="message" x="150" y="110"></text></svg>';
      conteneur.querySelector('text').textContent = TEXTES.cliquez;
      return;
    }

    const L = 300, H = 220;
    const marge = { haut: 20, bas: 32, gauche: 48, droite: 22 };
    const largeurGraphe = L - marge.gauche - marge.droite;
    const hauteurGraphe = H - marge.haut - marge.bas;

    let distMin = Math.min.apply(null, dernieresDistances);
    let distMax = Math.max.apply(null, dernieresDistances);
    let altMin = Math.min.apply(null, dernieresAltitudes);
    let altMax = Math.max.apply(null, dernieresAltitudes);

    // Si une ligne de visée est active, on étend le domaine pour que
    // l'objet (distance 0) reste visible sur le graphique, même si le
    // balayage affiché ne commence pas à P1 (navigation loin de l'objet).
    if (ligneViseeActive && derniereAltitudeObjet !== null) {
      distMin = Math.min(distMin, 0);
      altMin = Math.min(altMin, derniereAltitudeObjet, derniereAltitudeObjetBase ?? derniereAltitudeObjet, ligneViseeActive.altitude);
      altMax = Math.max(altMax, derniereAltitudeObjet, derniereAltitudeObjetBase ?? derniereAltitudeObjet, ligneViseeActive.altitude);
    }

    // Graphique inversé : l'observateur (point jaune cliqué) est à gauche, à la
    // distance 0, et l'objet à droite. Sans point cliqué, c'est l'extrémité la
    // plus éloignée du profil qui sert de référence à gauche.
    const distObservateur = ligneViseeActive ? ligneViseeActive.distance : distMax;
    const obsMin = distObservateur - distMax;
    const obsMax = distObservateur - distMin;
    const distEtendue = (obsMax - obsMin) || 1;
    const altEtendueBrute = (altMax - altMin) || 1;
    const altMinAff = altMin - altEtendueBrute * 0.1;
    const altMaxAff = altMax + altEtendueBrute * 0.1;
    const altEtendueAff = altMaxAff - altMinAff;

    function x(d) { return marge.gauche + ((distObservateur - d) - obsMin) / distEtendue * largeurGraphe; }
    function y(a) { return marge.haut + hauteurGraphe - (a - altMinAff) / altEtendueAff * hauteurGraphe; }

    let points = '';
    for (let i = 0; i < dernieresDistances.length; i++) {
      points += x(dernieresDistances[i]).toFixed(1) + ',' + y(dernieresAltitudes[i]).toFixed(1) + ' ';
    }

    let svg = '<svg viewBox="0 0 ' + L + ' ' + H + '">';

    // Grille horizontale + étiquettes d'altitude
    const nbLignes = 4;
    for (let i = 0; i <= nbLignes; i++) {
      const altVal = altMinAff + (altEtendueAff * i / nbLignes);
      const yPix = y(altVal);
      svg += '<line class="grille" x1="' + marge.gauche + '" y1="' + yPix + '" x2="' + (L - marge.droite) + '" y2="' + yPix + '" />';
      svg += '<text class="etiquette" x="' + (marge.gauche - 4) + '" y="' + (yPix + 3) + '" text-anchor="end">' + Math.round(altVal) + '</text>';
    }

    // Axes
    svg += '<line class="axe" x1="' + marge.gauche + '" y1="' + marge.haut + '" x2="' + marge.gauche + '" y2="' + (H - marge.bas) + '" />';
    svg += '<line class="axe" x1="' + marge.gauche + '" y1="' + (H - marge.bas) + '" x2="' + (L - marge.droite) + '" y2="' + (H - marge.bas) + '" />';

    // Étiquettes de distance (début / milieu / fin)
    [0, 0.5, 1].forEach(function (frac) {
      const dVal = obsMin + distEtendue * frac;
      const xPix = marge.gauche + frac * largeurGraphe;
      svg += '<text class="etiquette" x="' + xPix + '" y="' + (H - marge.bas + 13) + '" text-anchor="middle">' + Math.round(dVal) + '</text>';
    });

    // Titres des axes
    svg += '<text class="titreAxe" x="' + (L / 2) + '" y="' + (H - 2) + '" text-anchor="middle">' + TEXTES.distance + '</text>';
    svg += '<text class="titreAxe" x="0" y="0" transform="translate(11,' + (H / 2) + ') rotate(-90)" text-anchor="middle">' + TEXTES.altitude + '</text>';

    // Courbe de terrain
    svg += '<polyline class="courbe" points="' + points.trim() + '" />';

    // Lignes de visée (point jaune cliqué -> objet à distance 0) : rouge vers
    // le sommet, verte vers le pied — l'espace entre les deux montre le
    // champ de vision couvert par l'objet, vu depuis le point cliqué.
    if (ligneViseeActive && derniereAltitudeObjet !== null) {
      const x2 = x(ligneViseeActive.distance), y2 = y(ligneViseeActive.altitude);

      const x1Sommet = x(0), y1Sommet = y(derniereAltitudeObjet);
      svg += '<line class="ligneVisee" x1="' + x1Sommet + '" y1="' + y1Sommet + '" x2="' + x2 + '" y2="' + y2 + '" />';
      svg += '<circle class="pointVisee" cx="' + x1Sommet + '" cy="' + y1Sommet + '" r="3" />';

      if (derniereAltitudeObjetBase !== null) {
        const x1Base = x(0), y1Base = y(derniereAltitudeObjetBase);
        svg += '<line class="ligneViseeBase" x1="' + x1Base + '" y1="' + y1Base + '" x2="' + x2 + '" y2="' + y2 + '" />';
        svg += '<circle class="pointViseeBase" cx="' + x1Base + '" cy="' + y1Base + '" r="3" />';
      }

      svg += '<circle class="pointVisee" cx="' + x2 + '" cy="' + y2 + '" r="3" />';

      // Contrôle de visibilité : le terrain (les points du profil strictement entre
      // le pied de l'objet, à 0, et l'observateur, à D) passe-t-il au-dessus de la
      // ligne verte (pied) et/ou de la ligne rouge (sommet) ?
      if (derniereAltitudeObjetBase !== null && ligneViseeActive.distance > 0) {
        const D = ligneViseeActive.distance;
        const altObservateur = ligneViseeActive.altitude;
        const TOLERANCE_M = 0.5; // évite de compter le bruit des données d'altitude
        let coupeVerte = false;
        let coupeRouge = false;

        for (let i = 0; i < dernieresDistances.length; i++) {
          if (dernieresDistances[i] <= 0 || dernieresDistances[i] >= D) { continue; }
          const fraction = dernieresDistances[i] / D;
          const altLigneRouge = derniereAltitudeObjet + (altObservateur - derniereAltitudeObjet) * fraction;
          const altLigneVerte = derniereAltitudeObjetBase + (altObservateur - derniereAltitudeObjetBase) * fraction;
          if (dernieresAltitudes[i] > altLigneVerte + TOLERANCE_M) { coupeVerte = true; }
          if (dernieresAltitudes[i] > altLigneRouge + TOLERANCE_M) { coupeRouge = true; }
        }

        let texte, couleur;
        if (coupeRouge) {
          texte = TEXTES.nonVisible; couleur = '#ff0000';
        } else if (coupeVerte) {
          texte = TEXTES.partiel; couleur = '#fb8c00';
        } else {
          texte = TEXTES.visible; couleur = '#000000';
        }
        svg += '<text class="visibilite" x="' + (L / 2) + '" y="13" fill="' + couleur + '">' + texte + '</text>';
      }
    }

    svg += '</svg>';
    conteneur.innerHTML = svg;
  }

  // État initial : aucune donnée encore reçue.
  tracerProfil('[]', '[]', null, null);
</script>
</body>
</html>
""";

    /// <summary>
    /// Inserts textesJson verbatim where the template assigns TEXTES, so it must be a valid
    /// JavaScript expression. The default "{}" keeps that assignment syntactically complete. The
    /// script reads the keys cliquez, distance, altitude, nonVisible, partiel and visible from this
    /// object. The texts become raw SVG markup, except for the empty-profile message, which is set
    /// through textContent.
    /// </summary>
    public static string Construire(string textesJson = "{}") => Modele.Replace("__TEXTES__", textesJson);
}
