/*
 * Builds the complete HTML page for the WebView2 map by substituting host values into a fixed
 * template. Once loaded, the page's script talks to the C# host in both directions. The host calls
 * global functions such as calculerPointsJaunes, definirLigneAzimut, definirCarteFigee,
 * prechargerTuilesAzimuts and definirTextes. The page answers with JSON strings sent through
 * window.chrome.webview.postMessage; each carries a type field, except the position/altitude
 * message, which has only lat, lng and altitude. Each sweep and each preload carries a
 * host-supplied id. Async results whose id is no longer the latest are dropped, so only the newest
 * request reaches the host.
 */
using System.Globalization;

namespace AstroCalcApp;

/// <summary>
/// Génère le code HTML/JS de la carte (Leaflet + fonds de carte Esri)
/// embarqué dans le contrôle navigateur WebView2. Un clic sur la carte renvoie
/// les coordonnées du point à l'application C# via le bridge natif de
/// WebView2 (aucun serveur réseau à ouvrir).
/// </summary>
internal static class MapHtml
{
    /// <summary>
    /// Template for the whole page; the __LAT__, __LNG__, __HAUTEUR_OBS__, __HISTORIQUE__,
    /// __POINTS_SAUVEGARDES__ and __TEXTES__ markers are raw JavaScript slots filled by Construire.
    /// initCarte() must stay the script's last statement: the top-level const declarations must
    /// exist before it runs. Elevation pixels decode as r*256+g+b/256-32768, so r=128, g=100, b=0
    /// gives 100 m. The curvature drop d²/(2·7/6·6371000) is about 6.7 m at 10 km. Scale example:
    /// at 2 m per pixel, the largest candidate within 500 px is 1000 m, drawn 500 px wide and
    /// labelled "1 km". Visibility classes: 2 means clear, 1 means only the foot line is cut, 0
    /// means the top line is cut.
    /// </summary>
    private const string Modele = """

<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<link rel="stylesheet" href="https://unpkg.com/leaflet@1.9.4/dist/leaflet.css" />
<style>
  html, body { height: 100%; margin: 0; padding: 0; }
  body { display: flex; flex-direction: column; }
  #carte { flex: 1 1 auto; min-height: 0; margin: 0; padding: 0; }
  /* Curseur sablier pendant une recherche (balayage) : prioritaire sur le curseur de Leaflet. */
  body.attente, body.attente * { cursor: wait !important; }
  /* Carte figée pendant un balayage temporel : barre de recherche inutilisable. */
  body.fige #rechercheConteneur { pointer-events: none; opacity: 0.55; }
  body.fige .leaflet-control-zoom, body.fige .leaflet-control-layers { pointer-events: none; opacity: 0.55; }
  /* Barre de recherche au-dessus de la carte (et non plus posée dessus). */
  #rechercheConteneur {
    flex: none; display: flex; gap: 6px; align-items: center;
    background: #f1f3f4; padding: 6px 8px; border-bottom: 1px solid #c8c8c8;
    font-family: sans-serif; box-sizing: border-box;
  }
  #rechercheTexte {
    flex: 1 1 auto; min-width: 150px; padding: 5px 8px; border: 1px solid #ccc;
    border-radius: 3px; font-size: 13px;
  }
  #rechercheTexte.erreur { border-color: #d93025; background: #fdecea; }
  #rechercheBouton, #recentrerBouton, #googleMapsBouton {
    flex: none; padding: 5px 12px; border: none; background: #1a73e8; color: white;
    border-radius: 3px; cursor: pointer; font-size: 13px; white-space: nowrap;
  }
  #rechercheBouton:hover, #recentrerBouton:hover, #googleMapsBouton:hover { background: #1558b0; }
  /* Échelle en bas à gauche de la carte. */
  .echelleCarte {
    background: rgba(255,255,255,0.8); padding: 3px 6px 4px 6px; border-radius: 3px;
    font-family: sans-serif; font-size: 12px; color: #222; pointer-events: none;
  }
  .echelleTrait { height: 6px; margin-top: 2px; border: 2px solid #222; border-top: none; box-sizing: border-box; }
  /* Historique des recherches : liste affichée au survol du bouton Rechercher. */
  #historiqueListe {
    display: none; position: absolute; z-index: 2000; background: #ffffff;
    border: 1px solid #b0b0b0; border-radius: 3px; box-shadow: 0 2px 6px rgba(0,0,0,0.3);
    font-family: sans-serif; font-size: 13px; max-width: 380px; overflow: hidden;
  }
  .histItem { padding: 5px 10px; cursor: pointer; white-space: nowrap; text-overflow: ellipsis; overflow: hidden; }
  .histItem:hover { background: #e8f0fe; }
</style>
</head>
<body>
<div id="rechercheConteneur">
  <input type="text" id="rechercheTexte" placeholder="" autocomplete="off" />
  <button id="rechercheBouton" type="button" title="">Rechercher</button>
  <button id="recentrerBouton" type="button">Recentrer</button>
  <button id="googleMapsBouton" type="button">Voir sur Google Maps</button>
</div>
<div id="historiqueListe"></div>
<div id="carte"></div>
<script src="https://unpkg.com/leaflet@1.9.4/dist/leaflet.js"></script>
<script>
  let marqueur = null;
  let carte = null;
  let ligneAzimut = null;
  let marqueursPointsJaunes = [];
  let dernierBalayageId = 0;
  let carteFigee = false;
  let ignorerMoveend = false;
  let marqueursSauvegardes = [];
  let TEXTES = __TEXTES__;       // textes de l'interface, dans la langue choisie
  let couchesFond = null;
  let controleCouches = null;

  /// Sélecteur de fond de carte : noms traduits (recréé à chaque changement de langue).
  function reconstruireControleCouches() {
    if (!carte || !couchesFond) { return; }
    if (controleCouches) { carte.removeControl(controleCouches); }
    const noms = {};
    noms[TEXTES.plan] = couchesFond.plan;
    noms[TEXTES.terrain] = couchesFond.terrain;
    noms[TEXTES.satellite] = couchesFond.satellite;
    controleCouches = L.control.layers(noms, null, { position: 'topright' }).addTo(carte);
  }

  /// Applique les textes (barre de recherche, boutons, info-bulle, fonds de carte).
  function appliquerTextes() {
    document.getElementById('rechercheTexte').placeholder = TEXTES.lieu;
    const bouton = document.getElementById('rechercheBouton');
    bouton.textContent = TEXTES.rechercher;
    bouton.title = TEXTES.tipRecherche;
    document.getElementById('recentrerBouton').textContent = TEXTES.recentrer;
    document.getElementById('googleMapsBouton').textContent = TEXTES.googleMaps;
    reconstruireControleCouches();
  }

  /// Appelée par l'application quand la langue change.
  function definirTextes(textes) {
    TEXTES = textes;
    appliquerTextes();
  }

  let contexteBalayage = null; // P1, azimut et altitudes du dernier balayage (pour rappeler un profil)

  function initCarte() {
    const centreLat = __LAT__;
    const centreLng = __LNG__;

    carte = L.map('carte', { zoomControl: true }).setView([centreLat, centreLng], 12);

    // Les trois fonds de carte viennent d'Esri (fonds "World" publics,
    // gratuits et sans clé pour ce niveau d'usage) : ni tile.openstreetmap.org
    // (bloque activement les applications hors navigateur/site léger), ni
    // CARTO (exige désormais une clé API) ne conviennent pour un usage
    // embarqué dans une application de bureau.
    const couchePlan = L.tileLayer(
      'https://server.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer/tile/{z}/{y}/{x}',
      { attribution: 'Tiles &copy; Esri', maxZoom: 19 }
    );
    const coucheTerrain = L.tileLayer(
      'https://server.arcgisonline.com/ArcGIS/rest/services/World_Topo_Map/MapServer/tile/{z}/{y}/{x}',
      { attribution: 'Tiles &copy; Esri', maxZoom: 19 }
    );
    const coucheSatellite = L.tileLayer(
      'https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}',
      { attribution: 'Imagerie &copy; Esri', maxZoom: 19 }
    );

    // Sablier si le chargement des fonds de carte traîne (connexion lente).
    [couchePlan, coucheTerrain, coucheSatellite].forEach(function (couche) {
      let enAttente = false;
      const fin = function () { if (enAttente) { enAttente = false; finAttenteReseau(); } };
      couche.on('loading', function () { if (!enAttente) { enAttente = true; debutAttenteReseau(); } });
      couche.on('load', fin);
      couche.on('remove', fin);
    });

    coucheSatellite.addTo(carte);
    couchesFond = { plan: couchePlan, terrain: coucheTerrain, satellite: coucheSatellite };
    reconstruireControleCouches();

    // Échelle : trait avec 2 petits traits aux extrémités, longueur 1, 5, 10, 50, 100 m...
    // choisie pour faire entre 100 et 500 px.
    const ControleEchelle = L.Control.extend({
      options: { position: 'bottomleft' },
      onAdd: function () {
        const conteneurEchelle = L.DomUtil.create('div', 'echelleCarte');
        conteneurEchelle.innerHTML = '<div class="echelleEtiquette"></div><div class="echelleTrait"></div>';
        return conteneurEchelle;
      }
    });
    new ControleEchelle().addTo(carte);

    function mettreAJourEchelle() {
      const etiquette = document.querySelector('.echelleEtiquette');
      const trait = document.querySelector('.echelleTrait');
      if (!etiquette || !trait) {
        return;
      }
      const y = carte.getSize().y / 2;
      const gauche = carte.containerPointToLatLng([0, y]);
      const droite = carte.containerPointToLatLng([100, y]);
      const metresParPixel = gauche.distanceTo(droite) / 100;
      if (!(metresParPixel > 0)) {
        return;
      }

      // Plus grande valeur 1 x 10^n ou 5 x 10^n dont la longueur à l'écran ne dépasse pas 500 px.
      let valeur = 1;
      for (let exposant = -1; exposant <= 7; exposant++) {
        [1, 5].forEach(function (multiple) {
          const candidate = multiple * Math.pow(10, exposant);
          if (candidate / metresParPixel <= 500) {
            valeur = candidate;
          }
        });
      }

      trait.style.width = Math.round(valeur / metresParPixel) + 'px';
      etiquette.textContent = valeur >= 1000 ? (valeur / 1000) + ' km' : valeur + ' m';
    }
    carte.on('zoomend moveend resize', mettreAJourEchelle);
    mettreAJourEchelle();

    marqueur = L.marker([centreLat, centreLng]).addTo(carte);
    recupererAltitudeEtEnvoyer(centreLat, centreLng);

    initialiserRecherche();
    appliquerTextes();

    // Signale à l'application chaque fois que la vue (zoom ou déplacement) se
    // stabilise, pour qu'elle relance automatiquement le calcul (le balayage
    // dépend de ce qui est actuellement affiché).
    // Le moveend du chargement initial (setView à la création de la carte) est
    // déjà passé, avant cet abonnement : le premier reçu ici vient de l'utilisateur.
    carte.on('moveend', function () {
      if (ignorerMoveend) {
        return; // changement de vue commandé par l'application (rappel d'un point bleu)
      }
      window.chrome.webview.postMessage(JSON.stringify({ type: 'carteInactive' }));
    });

    // Points bleus sauvegardés (liste fournie par l'application au chargement).
    carte.createPane('paneSauvegardes').style.zIndex = 450;
    definirPointsSauvegardes(__POINTS_SAUVEGARDES__, null);

    carte.on('click', function (evenement) {
      if (carteFigee) {
        return; // balayage en cours : pas de déplacement du point P1
      }
      const lat = evenement.latlng.lat;
      const lng = evenement.latlng.lng;
      // Ne déplace pas tout de suite : demande confirmation côté application,
      // pour éviter de décaler l'objet par un clic imprécis sur la carte.
      window.chrome.webview.postMessage(JSON.stringify({
        type: 'demandeDeplacementPoint',
        lat: lat,
        lng: lng
      }));
    });
  }

  /// Appelée par l'application une fois le déplacement confirmé par l'utilisateur.
  function confirmerDeplacementPoint(lat, lng) {
    placerMarqueur(lat, lng);
    recupererAltitudeEtEnvoyer(lat, lng);
  }

  function placerMarqueur(lat, lng) {
    if (marqueur) {
      marqueur.setLatLng([lat, lng]);
    } else {
      marqueur = L.marker([lat, lng]).addTo(carte);
    }
  }

  /// Trace (ou met à jour) une ligne géoréférencée passant par (lat, lng),
  /// orientée selon l'azimut donné (degrés depuis le Nord). Comme elle est
  /// définie par de vraies coordonnées géographiques (et non des pixels),
  /// elle reste correctement positionnée quand on déplace/zoome la carte.
  /// Blanche si sousHorizon est vrai (astre non visible), rouge sinon.
  function definirLigneAzimut(lat, lng, azimutDeg, sousHorizon) {
    if (!carte) {
      return; // carte pas encore chargée : la ligne sera tracée au prochain calcul
    }

    const distanceM = 50000; // 50 km, suffisant à tout niveau de zoom usuel
    const azimutOppose = (azimutDeg + 180) % 360;

    // Beaucoup de points intermédiaires (pas juste les 2 extrémités) : la
    // ligne suit ainsi exactement le même tracé géodésique, point par point,
    // que celui utilisé pour positionner les points jaunes. Un simple segment
    // droit entre les 2 bouts divergeait légèrement de ce tracé sur de
    // longues portées, une fois projeté sur la carte.
    const NB_SEGMENTS_LIGNE = 100; // un point tous les 500 m
    const chemin = [[lat, lng]];
    for (let i = 1; i <= NB_SEGMENTS_LIGNE; i++) {
      const d = (distanceM * i) / NB_SEGMENTS_LIGNE;
      const pt = pointDestination(lat, lng, azimutOppose, d);
      chemin.push([pt.lat, pt.lng]);
    }

    const couleur = sousHorizon ? '#FFFFFF' : '#FF0000';

    if (ligneAzimut) {
      ligneAzimut.setLatLngs(chemin);
      ligneAzimut.setStyle({ color: couleur });
    } else {
      ligneAzimut = L.polyline(chemin, { color: couleur, opacity: 0.9, weight: 1.5 }).addTo(carte);
    }
  }

  /// Affiche les points sauvegardés (en bleu, au-dessus des points jaunes/orange) ;
  /// celui dont l'identifiant est selectionId est entouré de blanc. Ils ne sont jamais
  /// effacés par un balayage, un zoom ou un changement Soleil/Lune.
  function definirPointsSauvegardes(liste, selectionId) {
    marqueursSauvegardes.forEach(function (m) { carte.removeLayer(m); });
    marqueursSauvegardes = [];
    (liste || []).forEach(function (p) {
      const selectionne = p.id === selectionId;
      const marqueurBleu = L.circleMarker([p.lat, p.lng], {
        pane: 'paneSauvegardes', radius: selectionne ? 8 : 6,
        color: selectionne ? '#ffffff' : '#0d47a1', weight: selectionne ? 3 : 1.5,
        fillColor: '#1e88e5', fillOpacity: 1
      }).addTo(carte);
      marqueurBleu.bindTooltip(p.etiquette);
      marqueurBleu.on('click', function (evenement) {
        L.DomEvent.stopPropagation(evenement);
        if (carteFigee) {
          return; // balayage en cours : carte figée
        }
        window.chrome.webview.postMessage(JSON.stringify({ type: 'pointSauvegardeClique', id: p.id }));
      });
      marqueursSauvegardes.push(marqueurBleu);
    });
  }

  /// Affiche le profil (graphique + dessin de l'objet) d'un point précis, comme après
  /// un clic dessus, à partir du dernier balayage. Utilisé au rappel d'un point bleu.
  function afficherProfilPoint(lat, lng) {
    if (!contexteBalayage) {
      return;
    }
    const p2LatLng = L.latLng(lat, lng);
    const c = contexteBalayage;
    calculerProfilJusquauPoint(c.p1LatLng, c.azimutOppose, c.p1LatLng.distanceTo(p2LatLng),
      c.altitudeTotaleP1, c.altitudeBaseP1, p2LatLng);
  }

  /// Rappel d'un point sauvegardé : replace l'objet P1 et le cadrage de la carte,
  /// sans déclencher le recalcul habituel de fin de déplacement (l'application
  /// lance elle-même le calcul).
  function restaurerVue(latP1, lngP1, vueLat, vueLng, vueZoom) {
    placerMarqueur(latP1, lngP1);
    ignorerMoveend = true;
    try {
      carte.setView([vueLat, vueLng], vueZoom, { animate: false });
    } finally {
      ignorerMoveend = false;
    }
  }

  /// Fige (ou libère) la carte : pendant un balayage temporel, pas de déplacement,
  /// de zoom ni de nouveau fond de carte, donc plus aucune tuile de carte à charger.
  function definirCarteFigee(actif) {
    carteFigee = !!actif;
    document.body.classList.toggle('fige', carteFigee);
    if (!carte) {
      return;
    }
    ['dragging', 'touchZoom', 'doubleClickZoom', 'scrollWheelZoom', 'boxZoom', 'keyboard', 'tap'].forEach(function (nom) {
      const gestionnaire = carte[nom];
      if (gestionnaire) {
        if (carteFigee) { gestionnaire.disable(); } else { gestionnaire.enable(); }
      }
    });
  }

  /// Retire la ligne d'azimut de la carte (pendant un balayage temporel : rien
  /// n'est affiché tant qu'aucun point concordant n'a été trouvé).
  function masquerLigneAzimut() {
    if (ligneAzimut && carte) {
      carte.removeLayer(ligneAzimut);
    }
    ligneAzimut = null;
  }

  /// Retire tous les points jaunes actuellement affichés (utilisé notamment
  /// quand l'astre affiché passe sous l'horizon : plus aucun alignement n'a
  /// de sens photographique).
  function effacerPointsJaunes() {
    marqueursPointsJaunes.forEach(function (m) { carte.removeLayer(m); });
    marqueursPointsJaunes = [];
  }

  /// Calcule le point situé à une distance et un azimut donnés d'un point de
  /// départ (formule classique du point de destination sur une sphère).
  function pointDestination(latDeg, lngDeg, azimutDeg, distanceM) {
    const rayonTerreM = 6378137;
    const lat1 = latDeg * Math.PI / 180;
    const lng1 = lngDeg * Math.PI / 180;
    const azimut = azimutDeg * Math.PI / 180;
    const delta = distanceM / rayonTerreM;

    const lat2 = Math.asin(
      Math.sin(lat1) * Math.cos(delta) + Math.cos(lat1) * Math.sin(delta) * Math.cos(azimut));
    const lng2 = lng1 + Math.atan2(
      Math.sin(azimut) * Math.sin(delta) * Math.cos(lat1),
      Math.cos(delta) - Math.sin(lat1) * Math.sin(lat2));

    return { lat: lat2 * 180 / Math.PI, lng: lng2 * 180 / Math.PI };
  }

  // Rayon terrestre effectif (7/6 du rayon réel) : convention standard qui
  // combine la courbure de la Terre et la réfraction atmosphérique terrestre
  // (la lumière qui voyage presque à l'horizontale entre deux points au sol
  // se courbe légèrement vers le bas, compensant environ 1/7 de la courbure).
  const RAYON_TERRE_EFFECTIF_M = 6371000 * 7 / 6;

  /// Chute apparente (en mètres) d'un point situé à distanceM, due à la
  /// courbure terrestre (compensée en partie par la réfraction) : à
  /// soustraire de son altitude réelle pour obtenir son altitude apparente
  /// vue depuis un point de référence à distance 0.
  function chuteCourbureRefraction(distanceM) {
    return (distanceM * distanceM) / (2 * RAYON_TERRE_EFFECTIF_M);
  }

  // ------------------------------------------------------------------------
  // Altitude : tuiles Terrarium (AWS Open Data elevation-tiles-prod), gratuit,
  // sans clé, sans limite de débit significative (simples fichiers statiques
  // sur un CDN). Chaque pixel code une altitude ; on décode via un canvas.
  // ------------------------------------------------------------------------
  const ZOOM_ELEVATION = 15; // finesse maximale disponible pour les tuiles Terrarium (~5 m/pixel)
  const cacheTuilesElevation = new Map(); // 'z/x/y' -> Promise<ImageData>

  function coordonneesTuile(latDeg, lngDeg, zoom) {
    const n = Math.pow(2, zoom);
    const xTuile = (lngDeg + 180) / 360 * n;
    const latRad = latDeg * Math.PI / 180;
    const yTuile = (1 - Math.log(Math.tan(latRad) + 1 / Math.cos(latRad)) / Math.PI) / 2 * n;
    return { xTuile: xTuile, yTuile: yTuile };
  }

  // ---- Curseur sablier : recherche en cours (commandée par l'application) ou
  // attente de données réseau lentes (affiché seulement si l'attente dépasse 300 ms) ----
  let attenteApplication = false;
  let attentesReseau = 0;
  let attenteReseauAffichee = false;
  let minuterieAttenteReseau = null;

  function actualiserCurseurPage() {
    document.body.classList.toggle('attente', attenteApplication || attenteReseauAffichee);
  }

  function debutAttenteReseau() {
    attentesReseau++;
    if (attentesReseau === 1 && minuterieAttenteReseau === null) {
      minuterieAttenteReseau = setTimeout(function () {
        minuterieAttenteReseau = null;
        attenteReseauAffichee = attentesReseau > 0;
        actualiserCurseurPage();
      }, 300);
    }
  }

  function finAttenteReseau() {
    attentesReseau = Math.max(0, attentesReseau - 1);
    if (attentesReseau === 0) {
      if (minuterieAttenteReseau !== null) {
        clearTimeout(minuterieAttenteReseau);
        minuterieAttenteReseau = null;
      }
      if (attenteReseauAffichee) {
        attenteReseauAffichee = false;
        actualiserCurseurPage();
      }
    }
  }

  function chargerTuileElevation(z, x, y) {
    const cle = z + '/' + x + '/' + y;
    if (cacheTuilesElevation.has(cle)) {
      return cacheTuilesElevation.get(cle);
    }

    const promesse = new Promise(function (resolveBrut) {
      debutAttenteReseau();
      const resolve = function (valeur) { finAttenteReseau(); resolveBrut(valeur); };
      const image = new Image();
      image.crossOrigin = 'anonymous';
      image.onload = function () {
        const canevas = document.createElement('canvas');
        canevas.width = 256;
        canevas.height = 256;
        const contexte = canevas.getContext('2d');
        contexte.drawImage(image, 0, 0);
        try {
          resolve(contexte.getImageData(0, 0, 256, 256));
        } catch (erreur) {
          resolve(null);
        }
      };
      // Erreur réseau (passagère) : la tuile sort du cache pour être redemandée au prochain appel.
      image.onerror = function () { cacheTuilesElevation.delete(cle); resolve(null); };
      image.src = 'https://s3.amazonaws.com/elevation-tiles-prod/terrarium/' + z + '/' + x + '/' + y + '.png';
    });

    // Garde-fou mémoire : chaque tuile décodée occupe ~260 Ko.
    if (cacheTuilesElevation.size > 1500) {
      cacheTuilesElevation.delete(cacheTuilesElevation.keys().next().value);
    }
    cacheTuilesElevation.set(cle, promesse);
    return promesse;
  }

  /// Récupère l'altitude (mètres) d'un point par décodage d'une tuile
  /// Terrarium. Retourne null si la tuile n'a pas pu être chargée/décodée.
  function altitudeDepuisTuile(lat, lng, zoomTuile) {
    const zoomUtilise = zoomTuile || ZOOM_ELEVATION;
    const coords = coordonneesTuile(lat, lng, zoomUtilise);
    const xEntier = Math.floor(coords.xTuile);
    const yEntier = Math.floor(coords.yTuile);
    const pixelX = Math.min(255, Math.floor((coords.xTuile - xEntier) * 256));
    const pixelY = Math.min(255, Math.floor((coords.yTuile - yEntier) * 256));

    return chargerTuileElevation(zoomUtilise, xEntier, yEntier).then(function (donnees) {
      if (!donnees) {
        return null;
      }
      const index = (pixelY * 256 + pixelX) * 4;
      const r = donnees.data[index];
      const g = donnees.data[index + 1];
      const b = donnees.data[index + 2];
      return (r * 256 + g + b / 256) - 32768;
    });
  }

  function recupererAltitudeEtEnvoyer(lat, lng) {
    altitudeDepuisTuile(lat, lng)
      .then(function (altitude) { envoyerVersApplication(lat, lng, altitude); })
      .catch(function () { envoyerVersApplication(lat, lng, null); });
  }

  function envoyerVersApplication(lat, lng, altitude) {
    const message = { lat: lat, lng: lng, altitude: altitude };
    window.chrome.webview.postMessage(JSON.stringify(message));
  }

  // ------------------------------------------------------------------------
  // Recherche de lieu : service de géocodage Esri (même fournisseur que les
  // fonds de carte), gratuit et sans clé pour cet usage ponctuel. Préféré à
  // Nominatim (OpenStreetMap), dont la politique d'usage officielle
  // déconseille explicitement ce type d'intégration dans une application.
  // ------------------------------------------------------------------------
  function initialiserRecherche() {
    const champ = document.getElementById('rechercheTexte');
    const bouton = document.getElementById('rechercheBouton');

    // ---- Recherche par coordonnées (degrés décimaux ou degrés/minutes/secondes) ----
    function analyserCoordonnees(texte) {
      const t = texte.trim().replace(/[\u2032\u2018`\u00b4]/g, '\u0027').replace(/[\u2033\u201c\u201d]/g, '\u0022');
      // 1) Degrés décimaux : « lat, lng » (séparateur virgule, point-virgule ou espace).
      let m = t.match(/^([+-]?\d+(?:\.\d+)?)\s*[,;\s]\s*([+-]?\d+(?:\.\d+)?)$/);
      if (m) {
        return { lat: parseFloat(m[1]), lng: parseFloat(m[2]) };
      }
      // 2) Degrés, minutes, secondes, avec N/S/E/W (ou signe moins).
      const motif = /([+-]?)(\d+(?:\.\d+)?)\s*°\s*(?:(\d+(?:\.\d+)?)\s*')?\s*(?:(\d+(?:\.\d+)?)\s*(?:\u0022|''))?\s*([NSEWnsew])?/g;
      const parties = [];
      let r;
      while ((r = motif.exec(t)) !== null) {
        let valeur = parseFloat(r[2]) + (r[3] ? parseFloat(r[3]) / 60 : 0) + (r[4] ? parseFloat(r[4]) / 3600 : 0);
        const lettre = r[5] ? r[5].toUpperCase() : '';
        if (r[1] === '-' || lettre === 'S' || lettre === 'W') {
          valeur = -valeur;
        }
        parties.push({ valeur: valeur, lettre: lettre });
      }
      if (parties.length !== 2) {
        return null;
      }
      let lat = parties[0];
      let lng = parties[1];
      if (lat.lettre === 'E' || lat.lettre === 'W' || lng.lettre === 'N' || lng.lettre === 'S') {
        const temp = lat; lat = lng; lng = temp;
      }
      return { lat: lat.valeur, lng: lng.valeur };
    }

    // Centre la carte sur un point, avec une largeur d'environ 2 km à l'écran.
    function centrerSurPoint(latLieu, lngLieu) {
      const LARGEUR_VISEE_M = 2000;
      const largeurPx = Math.max(100, carte.getSize().x);
      const metresParPixelVises = LARGEUR_VISEE_M / largeurPx;
      const zoomVise = Math.log2(156543.03392 * Math.cos(latLieu * Math.PI / 180) / metresParPixelVises);
      const zoomEntier = Math.max(1, Math.min(18, Math.round(zoomVise)));
      carte.setView([latLieu, lngLieu], zoomEntier);
    }

    // ---- Historique des 5 dernières recherches (affiché au survol du champ de saisie) ----
    const HISTORIQUE_MAX = 5;
    let historique = __HISTORIQUE__;
    if (!Array.isArray(historique)) { historique = []; }
    historique = historique.slice(0, HISTORIQUE_MAX);
    const listeHistorique = document.getElementById('historiqueListe');
    let minuterieMasquage = null;

    function memoriserRecherche(requete) {
      historique = [requete].concat(historique.filter(function (t) { return t !== requete; })).slice(0, HISTORIQUE_MAX);
      window.chrome.webview.postMessage(JSON.stringify({ type: 'historiqueRecherches', liste: historique }));
    }

    function masquerHistorique() {
      listeHistorique.style.display = 'none';
    }

    function annulerMasquage() {
      if (minuterieMasquage !== null) {
        clearTimeout(minuterieMasquage);
        minuterieMasquage = null;
      }
    }

    function programmerMasquage() {
      annulerMasquage();
      minuterieMasquage = setTimeout(masquerHistorique, 250);
    }

    function afficherHistorique() {
      annulerMasquage();
      if (historique.length === 0) {
        return;
      }
      listeHistorique.innerHTML = '';
      historique.forEach(function (texte) {
        const ligne = document.createElement('div');
        ligne.className = 'histItem';
        ligne.textContent = texte;
        ligne.title = texte;
        ligne.addEventListener('click', function () {
          champ.value = texte;
          masquerHistorique();
          rechercherLieu();
        });
        listeHistorique.appendChild(ligne);
      });
      const zoneChamp = champ.getBoundingClientRect();
      listeHistorique.style.left = Math.max(0, zoneChamp.left) + 'px';
      listeHistorique.style.top = zoneChamp.bottom + 'px';
      listeHistorique.style.minWidth = zoneChamp.width + 'px';
      listeHistorique.style.display = 'block';
    }

    champ.addEventListener('mouseenter', afficherHistorique);
    champ.addEventListener('mouseleave', programmerMasquage);
    champ.addEventListener('input', masquerHistorique);
    listeHistorique.addEventListener('mouseenter', annulerMasquage);
    listeHistorique.addEventListener('mouseleave', programmerMasquage);

    function rechercherLieu() {
      const requete = champ.value.trim();
      if (!requete) {
        return;
      }
      champ.classList.remove('erreur');

      // Coordonnées (décimales ou degrés/minutes/secondes) : pas de service de
      // recherche, on va directement au point.
      const coordonnees = analyserCoordonnees(requete);
      if (coordonnees) {
        if (!isFinite(coordonnees.lat) || !isFinite(coordonnees.lng)
            || Math.abs(coordonnees.lat) > 90 || Math.abs(coordonnees.lng) > 180) {
          champ.classList.add('erreur'); // coordonnées hors limites
          return;
        }
        centrerSurPoint(coordonnees.lat, coordonnees.lng);
        memoriserRecherche(requete);
        return;
      }

      // Sinon : recherche par texte (nom de lieu, adresse...).
      const url = 'https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer/findAddressCandidates'
        + '?f=json&maxLocations=1&singleLine=' + encodeURIComponent(requete);
      debutAttenteReseau();
      fetch(url)
        .then(function (reponse) { return reponse.json(); })
        .then(function (donnees) {
          if (donnees.candidates && donnees.candidates.length > 0) {
            const candidat = donnees.candidates[0];
            const latLieu = candidat.location.y;
            const lngLieu = candidat.location.x;

            centrerSurPoint(latLieu, lngLieu);
            memoriserRecherche(requete);
          } else {
            champ.classList.add('erreur'); // lieu introuvable : champ en rouge, pas de message bloquant
          }
        })
        .catch(function () { champ.classList.add('erreur'); }) // réseau ou réponse invalide : champ en rouge aussi
        .then(finAttenteReseau);
    }

    bouton.addEventListener('click', rechercherLieu);
    champ.addEventListener('input', function () { champ.classList.remove('erreur'); });
    champ.addEventListener('keydown', function (evenement) {
      if (evenement.key === 'Enter') {
        evenement.preventDefault();
        rechercherLieu();
      }
    });

    // Bouton Recentrer : revient sur P1 (le marqueur connaît déjà sa position
    // actuelle, pas besoin de redemander à l'application).
    document.getElementById('recentrerBouton').addEventListener('click', function () {
      if (marqueur) {
        const position = marqueur.getLatLng();
        centrerSurPoint(position.lat, position.lng); // même zoom que la recherche (~2 km de large)
      }
    });

    // Bouton Voir sur Google Maps : transmet le cadrage actuel (centre, zoom)
    // à l'application, qui ouvrira le navigateur système sur ce même cadrage.
    document.getElementById('googleMapsBouton').addEventListener('click', function () {
      const centre = carte.getCenter();
      window.chrome.webview.postMessage(JSON.stringify({
        type: 'ouvrirGoogleMaps',
        lat: centre.lat,
        lng: centre.lng,
        zoom: carte.getZoom()
      }));
    });
  }

  // ------------------------------------------------------------------------
  // Préchargement des tuiles d'altitude : avant un balayage temporel, on charge
  // d'un coup (en parallèle) toutes les tuiles du secteur que la ligne
  // d'azimut va parcourir, pour que les pas suivants ne fassent plus aucune
  // requête réseau.
  // ------------------------------------------------------------------------
  let dernierPrechargementId = 0;

  function definirCurseurAttente(actif) {
    attenteApplication = !!actif;
    actualiserCurseurPage();
  }

  function annulerPrechargement() {
    dernierPrechargementId = -1;
  }

  function prechargerTuilesAzimuts(latP1, lngP1, azimuts, porteeMaxM, zoomTuile, prechargementId) {
    dernierPrechargementId = prechargementId;

    function signaler(type, faits, total) {
      window.chrome.webview.postMessage(JSON.stringify({ type: type, id: prechargementId, faits: faits, total: total }));
    }

    if (!carte || !azimuts || azimuts.length === 0) {
      signaler('prechargementTermine', 0, 0);
      return;
    }

    const bounds = carte.getBounds();
    const pasMetres = 150; // bien inférieur à la largeur d'une tuile (plusieurs centaines de mètres)
    const tuiles = new Map();

    azimuts.forEach(function (azimut) {
      const azimutOppose = (azimut + 180) % 360;
      let dansLaVue = false;
      for (let d = 0; d <= porteeMaxM; d += pasMetres) {
        const pointGeo = pointDestination(latP1, lngP1, azimutOppose, d);
        if (bounds.contains(L.latLng(pointGeo.lat, pointGeo.lng))) {
          dansLaVue = true;
          const coords = coordonneesTuile(pointGeo.lat, pointGeo.lng, zoomTuile);
          const x = Math.floor(coords.xTuile);
          const y = Math.floor(coords.yTuile);
          tuiles.set(x + '/' + y, { x: x, y: y });
        } else if (dansLaVue) {
          break; // sorti de la zone visible : on n'y revient pas
        }
      }
    });

    const liste = Array.from(tuiles.values());
    const total = liste.length;
    let indice = 0;
    let faits = 0;

    function suivante() {
      if (prechargementId !== dernierPrechargementId || indice >= total) {
        return Promise.resolve();
      }
      const tuile = liste[indice++];
      return chargerTuileElevation(zoomTuile, tuile.x, tuile.y).then(function () {
        faits++;
        if (prechargementId === dernierPrechargementId && (faits % 5 === 0 || faits === total)) {
          signaler('prechargementProgression', faits, total);
        }
        return suivante();
      });
    }

    const ouvriers = [];
    for (let i = 0; i < 12; i++) {
      ouvriers.push(suivante());
    }

    Promise.all(ouvriers).then(function () {
      if (prechargementId === dernierPrechargementId) {
        signaler('prechargementTermine', faits, total);
      }
    });
  }

  /// Signale à l'application C# la fin d'un balayage (nombre de points jaunes
  /// trouvés, et le profil distance/altitude de tous les points balayés pour
  /// le graphique), sauf si un balayage plus récent a entre-temps pris le relais.
  function terminerBalayage(balayageId, nombrePoints, distances, altitudes) {
    if (balayageId !== dernierBalayageId) {
      return; // une requête plus récente a déjà pris le relais : on ignore
    }
    window.chrome.webview.postMessage(JSON.stringify({
      type: 'balayageTermine',
      id: balayageId,
      points: nombrePoints,
      distances: distances || [],
      altitudes: altitudes || []
    }));
  }

  /// Balaie la portion actuellement visible de la ligne d'azimut, en avançant
  /// par pas réels (convertis depuis l'échantillonnage en pixels via la
  /// résolution du niveau de zoom courant), et marque en jaune chaque point
  /// (P2) où l'angle vers le sommet de l'objet en P1 correspond à
  /// altitudeCibleDeg (Soleil ou Lune) à toleranceDeg près.
  function calculerPointsJaunes(latP1, lngP1, azimutDeg, altitudeTotaleP1, altitudeBaseP1, altitudeCibleDeg, toleranceDeg, echantillonnagePx, porteeMaxM, balayageId, zoomElevation, envoyerProfil) {
    dernierBalayageId = balayageId;

    effacerPointsJaunes();

    if (!carte) {
      terminerBalayage(balayageId, 0, [], []);
      return;
    }

    const bounds = carte.getBounds();
    const zoom = carte.getZoom();

    // Résolution Web Mercator standard : mètres par pixel selon le zoom et la latitude.
    const metresParPixel = 156543.03392 * Math.cos(latP1 * Math.PI / 180) / Math.pow(2, zoom);
    const pasMetres = echantillonnagePx * metresParPixel;

    const azimutOppose = (azimutDeg + 180) % 360;
    contexteBalayage = {
      p1LatLng: L.latLng(latP1, lngP1), azimutOppose: azimutOppose,
      altitudeTotaleP1: altitudeTotaleP1, altitudeBaseP1: altitudeBaseP1
    };

    const pointsAEvaluer = [];
    let dansLaVue = false;
    const maxIterations = 20000; // garde-fou

    for (let d = 0, iterations = 0; d <= porteeMaxM && iterations < maxIterations; d += pasMetres, iterations++) {
      const pointGeo = pointDestination(latP1, lngP1, azimutOppose, d);
      const latLng = L.latLng(pointGeo.lat, pointGeo.lng);
      const visible = bounds.contains(latLng);

      if (visible) {
        dansLaVue = true;
        pointsAEvaluer.push(latLng);
      } else if (dansLaVue) {
        break; // ligne droite : une fois sorti de la zone visible, on n'y revient pas
      }
    }

    if (pointsAEvaluer.length === 0) {
      terminerBalayage(balayageId, 0, [], []);
      return;
    }

    const p1LatLng = L.latLng(latP1, lngP1);
    evaluerPointsPourAngle(pointsAEvaluer, p1LatLng, azimutOppose, altitudeTotaleP1, altitudeBaseP1, altitudeCibleDeg, toleranceDeg, balayageId, zoomElevation, envoyerProfil);
  }

  /// Étape 1 : repère les points depuis lesquels l'astre (altitudeCibleDeg) se trouve
  /// entre le pied de l objet en P1 moins 0.265° (fixe) et son sommet plus toleranceDeg (réglable),
  /// à partir des altitudes du balayage.
  /// Étape 2 : pour chacun de ces candidats seulement, on contrôle la visibilité
  /// exactement comme le graphique (même profil, même règle) : seuls les points
  /// visibles (jaunes) ou partiellement visibles (oranges) sont dessinés.
  // Sous l'horizon de l'objet (ligne verte) : tolérance fixe de 0.265° (rayon du disque), non réglable,
  // soit le disque tangent à l'horizon. Seule la tolérance au-dessus du sommet se règle.
  const TOLERANCE_BAS_DEG = 0.265; // rayon du disque (0.53° / 2) : tangent à l'horizon

  function evaluerPointsPourAngle(points, p1LatLng, azimutOppose, altitudeTotaleP1, altitudeBaseP1, altitudeCibleDeg, toleranceDeg, balayageId, zoomElevation, envoyerProfil) {
    const promesses = points.map(function (p) { return altitudeDepuisTuile(p.lat, p.lng, zoomElevation); });

    Promise.all(promesses)
      .then(function (altitudesBrutes) {
        if (balayageId !== dernierBalayageId) {
          return; // une requête plus récente a déjà pris le relais
        }

        const distances = [];
        const altitudes = [];
        const candidats = [];

        points.forEach(function (p2LatLng, indexPoint) {
          const altitudeP2 = altitudesBrutes[indexPoint];
          if (altitudeP2 === null || altitudeP2 === undefined) {
            return; // tuile indisponible pour ce point : on l'ignore
          }

          const distanceP2 = p1LatLng.distanceTo(p2LatLng);
          if (distanceP2 < 1) {
            return; // évite une division par une distance quasi nulle
          }

          // Altitude apparente corrigée de la courbure terrestre + réfraction
          // (sinon, à 17 km par exemple, l'objet paraîtrait ~23 m trop haut).
          const altitudeP2Corrigee = altitudeP2 - chuteCourbureRefraction(distanceP2);

          if (envoyerProfil) {
            distances.push(distanceP2);
            altitudes.push(altitudeP2Corrigee);
          }

          // Angles vus depuis P2 (yeux de l'observateur) : le sommet et le pied de
          // l'objet. Le centre de l'astre doit tomber entre le pied - tolérance et
          // le sommet + tolérance.
          const altitudeYeux = altitudeP2Corrigee + HAUTEUR_OBSERVATEUR_M;
          const angleSommetDeg = Math.atan((altitudeTotaleP1 - altitudeYeux) / distanceP2) * 180 / Math.PI;
          const anglePiedDeg = Math.atan((altitudeBaseP1 - altitudeYeux) / distanceP2) * 180 / Math.PI;
          if (altitudeCibleDeg >= anglePiedDeg - TOLERANCE_BAS_DEG && altitudeCibleDeg <= angleSommetDeg + toleranceDeg) {
            candidats.push({ latLng: p2LatLng, distance: distanceP2 });
          }
        });

        // Contrôle de visibilité de chaque candidat, sur TOUT le trajet jusqu'à P1
        // (même hors de la zone affichée). Les tuiles sont partagées entre candidats
        // (ils sont tous sur la même ligne), donc peu de données en plus.
        const controles = candidats.map(function (candidat) {
          return obtenirProfil(p1LatLng, azimutOppose, candidat.distance).then(function (profil) {
            return classerProfil(profil, candidat.distance, altitudeTotaleP1, altitudeBaseP1);
          });
        });

        return Promise.all(controles).then(function (classes) {
          if (balayageId !== dernierBalayageId) {
            return;
          }

          let nombrePoints = 0;
          candidats.forEach(function (candidat, i) {
            const visibilite = classes[i];
            if (visibilite === 0) {
              return; // non visible : ni dessiné, ni cliquable
            }

            // Jaune = visible, orange = partiellement visible.
            const styleMarqueur = visibilite === 2
              ? { radius: 5, color: '#B8860B', weight: 1, fillColor: '#FFD700', fillOpacity: 1 }
              : { radius: 5, color: '#B35F00', weight: 1, fillColor: '#FF8C00', fillOpacity: 1 };
            const marqueurPoint = L.circleMarker(candidat.latLng, styleMarqueur).addTo(carte);
            marqueurPoint.on('click', function (evenement) {
              // Sans ça, le clic remonte aussi jusqu'au clic de la carte
              // (comportement par défaut de Leaflet), ce qui déclencherait en
              // plus la demande de déplacement du point P1.
              L.DomEvent.stopPropagation(evenement);
              calculerProfilJusquauPoint(p1LatLng, azimutOppose, candidat.distance, altitudeTotaleP1, altitudeBaseP1, candidat.latLng);
            });
            marqueursPointsJaunes.push(marqueurPoint);
            nombrePoints++;
          });

          terminerBalayage(balayageId, nombrePoints, distances, altitudes);
        });
      })
      .catch(function () {
        terminerBalayage(balayageId, 0, [], []);
      });
  }

  // Profil du terrain entre P1 (distance 0) et un point à distanceCible : 120
  // échantillons, altitudes corrigées de la courbure + réfraction. C'est le profil
  // affiché dans le graphique ET celui qui sert au contrôle de visibilité.
  const NB_ECHANTILLONS_PROFIL = 120;

  // Hauteur des yeux de l'observateur au-dessus du sol (point jaune/orange) :
  // ajoutée à l'altitude du terrain pour l'angle de visée et la visibilité.
  const HAUTEUR_OBSERVATEUR_M = __HAUTEUR_OBS__; // config.ini : HauteurObservateur

  function obtenirProfil(p1LatLng, azimutOppose, distanceCible) {
    const promesses = [];
    for (let i = 0; i <= NB_ECHANTILLONS_PROFIL; i++) {
      const d = (distanceCible * i) / NB_ECHANTILLONS_PROFIL;
      const pointGeo = pointDestination(p1LatLng.lat, p1LatLng.lng, azimutOppose, d);
      promesses.push(altitudeDepuisTuile(pointGeo.lat, pointGeo.lng));
    }

    return Promise.all(promesses).then(function (altitudesBrutes) {
      const distances = [];
      const altitudes = [];
      altitudesBrutes.forEach(function (altitudeBrute, index) {
        const d = (distanceCible * index) / NB_ECHANTILLONS_PROFIL;
        distances.push(d);
        altitudes.push((altitudeBrute === null || altitudeBrute === undefined ? 0 : altitudeBrute) - chuteCourbureRefraction(d));
      });
      // L'altitude de l'observateur est celle du dernier échantillon (exactement
      // à distanceCible) plus la hauteur de ses yeux.
      return {
        distances: distances,
        altitudes: altitudes,
        altitudeCible: (altitudes.length > 0 ? altitudes[altitudes.length - 1] : 0) + HAUTEUR_OBSERVATEUR_M
      };
    });
  }

  // Même règle que l'annotation du graphique (tous les points du profil sauf les
  // deux extrémités, tolérance 0,5 m). Retourne 0 = non visible (le terrain coupe
  // la ligne rouge), 1 = partiellement visible (coupe seulement la verte), 2 = visible.
  function classerProfil(profil, distanceCible, altitudeTotaleP1, altitudeBaseP1) {
    const TOLERANCE_M = 0.5;
    let coupeVerte = false;
    for (let i = 1; i < profil.distances.length - 1; i++) {
      const fraction = profil.distances[i] / distanceCible;
      const altLigneRouge = altitudeTotaleP1 + (profil.altitudeCible - altitudeTotaleP1) * fraction;
      const altLigneVerte = altitudeBaseP1 + (profil.altitudeCible - altitudeBaseP1) * fraction;
      if (profil.altitudes[i] > altLigneRouge + TOLERANCE_M) {
        return 0;
      }
      if (profil.altitudes[i] > altLigneVerte + TOLERANCE_M) {
        coupeVerte = true;
      }
    }
    return coupeVerte ? 1 : 2;
  }

  /// Recalcule un profil altitude/distance complet entre l'objet (P1) et un
  /// point cliqué, même si cette portion n'est pas (ou plus) affichée à
  /// l'écran (cas où on a zoomé/dézoomé après le balayage). Permet de voir si
  /// le relief masque l'objet sur toute la distance, pas seulement la portion
  /// actuellement visible.
  function calculerProfilJusquauPoint(p1LatLng, azimutOppose, distanceCible, altitudeTotaleP1, altitudeBaseP1, p2LatLng) {
    obtenirProfil(p1LatLng, azimutOppose, distanceCible)
      .then(function (profil) {
        const centreVue = carte.getCenter();
        window.chrome.webview.postMessage(JSON.stringify({
          type: 'profilJusquauPointTermine',
          p2Lat: p2LatLng ? p2LatLng.lat : null,
          p2Lng: p2LatLng ? p2LatLng.lng : null,
          visibilite: classerProfil(profil, distanceCible, altitudeTotaleP1, altitudeBaseP1),
          vueLat: centreVue.lat,
          vueLng: centreVue.lng,
          vueZoom: carte.getZoom(),
          distances: profil.distances,
          altitudes: profil.altitudes,
          distanceCible: distanceCible,
          altitudeCible: profil.altitudeCible,
          altitudeTotaleP1: altitudeTotaleP1,
          altitudeBaseP1: altitudeBaseP1
        }));
      })
      .catch(function () {
        // Service d'altitude indisponible : on abandonne silencieusement.
      });
  }

  initCarte();
</script>
</body>
</html>
""";

    /// <summary>
    /// Every occurrence of each marker is replaced, in this order. The three numbers use the
    /// invariant culture, so they always print with a dot, such as 45.5. A culture with a decimal
    /// comma would print 45,5 and break the JavaScript literal. The three JSON arguments are
    /// inserted verbatim and must already be valid JavaScript expressions. With the defaults,
    /// history and saved points start empty. The text table starts as {}, so the buttons and layer
    /// names get undefined until definirTextes supplies real texts. A history value that is not an
    /// array is turned into an empty list by the page.
    /// </summary>
    public static string Construire(double latitudeInitiale, double longitudeInitiale, double hauteurObservateurM = 1.5, string historiqueJson = "[]", string pointsSauvegardesJson = "[]", string textesJson = "{}")
        => Modele.Replace("__LAT__", latitudeInitiale.ToString(CultureInfo.InvariantCulture))
                 .Replace("__LNG__", longitudeInitiale.ToString(CultureInfo.InvariantCulture))
                 .Replace("__HAUTEUR_OBS__", hauteurObservateurM.ToString(CultureInfo.InvariantCulture))
                 .Replace("__HISTORIQUE__", historiqueJson)
                 .Replace("__POINTS_SAUVEGARDES__", pointsSauvegardesJson)
                 .Replace("__TEXTES__", textesJson);
}
