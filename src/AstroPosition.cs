using System;

namespace AstroCalcApp
{
    // Résultat d'un calcul : un couple (hauteur, azimut) dans le repère
    // géographique usuel, azimut compté depuis le Nord dans le sens horaire
    // (Nord = 0°, Est = 90°, Sud = 180°, Ouest = 270°).
    public readonly struct HorizontalPosition
    {
        public double AltitudeDeg { get; }   // au-dessus de l'horizon (négatif = sous l'horizon)
        public double AzimuthDeg { get; }    // depuis le Nord, sens horaire, 0..360°

        public HorizontalPosition(double altitudeDeg, double azimuthDeg)
        {
            AltitudeDeg = altitudeDeg;
            AzimuthDeg = azimuthDeg;
        }

        public override string ToString()
            => $"Altitude = {AltitudeDeg:F4}°, Azimut = {AzimuthDeg:F4}° (0°=Nord, 90°=Est)";
    }

    /// <summary>
    /// All public inputs and outputs are in degrees, and internal work is in radians. Only the
    /// instant of localTime matters, because it is converted to UTC first, so its offset does not
    /// change the result.
    /// </summary>
    public static class AstroPosition
    {
        private const double Rad = Math.PI / 180.0;
        private const double J2000 = 2451545.0;

        // Obliquité de l'écliptique (valeur fixe), en radians.
        private const double ObliquityEcliptic = 0.40909994067971484;

        public static HorizontalPosition GetSunPosition(
            DateTimeOffset localTime,
            double latitudeDeg,
            double longitudeDeg,
            double altitudeObservateurM = 0)
        {
            // d is in days from the J2000 epoch. Positive longitudes are east, so lw holds a
            // west-positive angle.
            double d = ToDaysSinceJ2000(localTime);
            double lw = -longitudeDeg * Rad;
            double phi = latitudeDeg * Rad;

            var (ra, dec) = SunEquatorialCoordinates(d);
            // Hour angle in radians. SiderealTime is never reduced modulo 2π, which is harmless
            // because H only feeds sin, cos and tan.
            double H = SiderealTime(d, lw) - ra;
            double az = Azimuth(H, phi, dec);
            double alt = Altitude(H, phi, dec);

            // The Sun gets no parallax correction. Refraction is evaluated at the geometric
            // altitude and then added to it.
            return ToResult(alt + AtmosphericRefraction(alt, altitudeObservateurM), az);
        }

        /// <summary>Phase de Lune pour un instant donné : élongation moyenne de la Lune (degrés, 0..360).
        /// 0° = nouvelle Lune, 90° = premier quartier, 180° = pleine Lune, 270° = dernier quartier.
        /// Ne dépend pas de la position de l'observateur (c'est un angle au centre de la Terre).</summary>
        public static double GetMoonPhaseElongationDeg(DateTimeOffset localTime)
        {
            // T is in Julian centuries of 36525 days.
            double t = ToDaysSinceJ2000(localTime) / 36525.0;
            // This is the same polynomial as elongationMoyenneDeg in MoonEquatorialCoordinates,
            // and the two must change together. It is a mean angle rather than one derived from
            // the coordinates, so it need not match the ElongationDeg returned by
            // GetMoonIlluminationGeometry.
            return NormaliserDeg(Poly(t, 297.8501921, 445267.1114034, -0.0018819, 1.83194472e-6, -8.84447e-9));
        }

        public static HorizontalPosition GetMoonPosition(
            DateTimeOffset localTime,
            double latitudeDeg,
            double longitudeDeg,
            double altitudeObservateurM = 0)
        {
            double d = ToDaysSinceJ2000(localTime);
            double lw = -longitudeDeg * Rad;
            double phi = latitudeDeg * Rad;

            // distanceKm comes from the same series, so the parallax below follows the Moon's
            // varying distance.
            var (ra, dec, distanceKm) = MoonEquatorialCoordinates(d);
            double H = SiderealTime(d, lw) - ra;
            double az = Azimuth(H, phi, dec);
            double alt = Altitude(H, phi, dec);

            // Parallaxe lunaire (la Lune est assez proche pour que cela compte,
            // contrairement au Soleil) : corrigée avant la réfraction.
            double parallaxe = Math.Asin(RayonTerreEquatorialKm / distanceKm);
            // At about 385000 km, the parallax is asin(6378.137 / 385000.56) ≈ 0.01657 rad ≈
            // 0.95°. It lowers the Moon by that full amount at the horizon, where cos(alt) is 1,
            // and by nothing at the zenith.
            double altApparente = alt - parallaxe * Math.Cos(alt);

            return ToResult(altApparente + AtmosphericRefraction(altApparente, altitudeObservateurM), az);
        }

        /// <summary>Rayon équatorial de la Terre, en km (WGS84).</summary>
        private const double RayonTerreEquatorialKm = 6378.137;

        /// <summary>Angle (degrés, dans [-180°, 180°)) du bord éclairé de la Lune, mesuré depuis la
        /// direction du zénith local. Partie « angle » de GetMoonIlluminationGeometry.</summary>
        public static double GetMoonBrightLimbAngleFromZenithDeg(
            DateTimeOffset localTime,
            double latitudeDeg,
            double longitudeDeg)
            => GetMoonIlluminationGeometry(localTime, latitudeDeg, longitudeDeg).AngleFromZenithDeg;

        /// <summary>Géométrie d'éclairement de la Lune vue de l'observateur :
        /// <para>- ElongationDeg : angle entre le Soleil et la Lune vu du centre de la Terre (0..180°) ;</para>
        /// <para>- AngleFromZenithDeg : direction du bord éclairé, depuis le zénith local (-180..180°).</para></summary>
        public static (double ElongationDeg, double AngleFromZenithDeg) GetMoonIlluminationGeometry(
            DateTimeOffset localTime,
            double latitudeDeg,
            double longitudeDeg)
        {
            // Both bodies are computed for the same d, so the two angles below refer to a single
            // instant.
            double d = ToDaysSinceJ2000(localTime);
            double lw = -longitudeDeg * Rad;
            double phi = latitudeDeg * Rad;

            var (raSun, decSun) = SunEquatorialCoordinates(d);
            var (raMoon, decMoon, _) = MoonEquatorialCoordinates(d);

            // Angle de position du bord éclairé, mesuré depuis le Nord équatorial.
            double angleBordEclaire = Math.Atan2(Math.Cos(decSun) * Math.Sin(raSun - raMoon),
                                                 Math.Sin(decSun) * Math.Cos(decMoon)
                                                 - Math.Cos(decSun) * Math.Sin(decMoon) * Math.Cos(raSun - raMoon));

            // Angle parallactique de la Lune : passage du Nord équatorial au zénith local.
            double h = SiderealTime(d, lw) - raMoon;
            // Tan(phi) grows without bound as the latitude approaches ±90°, which makes this angle
            // meaningless at the poles.
            double nZenith = Math.Atan2(Math.Sin(h), Math.Tan(phi) * Math.Cos(decMoon) - Math.Sin(decMoon) * Math.Cos(h));

            // The difference between the two angles can fall outside ±180°. For example, 190°
            // becomes −170° after the normalisation below, and −190° becomes 170°.
            double angleDegrees = (angleBordEclaire - nZenith) / Rad;

            // Normalisation dans [-180°, 180°).
            angleDegrees = ((angleDegrees + 180.0) % 360.0 + 360.0) % 360.0 - 180.0;

            // Élongation Soleil-Lune, vue du centre de la Terre.
            double cosElongation = Math.Sin(decMoon) * Math.Sin(decSun) + Math.Cos(decMoon) * Math.Cos(decSun) * Math.Cos(raMoon - raSun);
            // Rounding can push the cosine slightly past ±1, and Acos would then return NaN. The
            // clamp keeps the result within 0..180°.
            double elongationDeg = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosElongation))) / Rad;

            return (elongationDeg, angleDegrees);
        }

        // ------------------------------------------------------------------
        // Fonctions internes

        private static double NormaliserDeg(double deg)
        {
            // In C#, % keeps the sign of the dividend. For example, −30 % 360 = −30, which the
            // next line turns into 330, and 720 becomes 0.
            deg %= 360.0;
            if (deg < 0) deg += 360.0;
            return deg;
        }

        /// <summary>
        /// OLE Automation day 0 corresponds to Julian date 2415018.5. Adding that and subtracting
        /// J2000 gives d = 0 at the J2000 epoch.
        /// </summary>
        private static double ToDaysSinceJ2000(DateTimeOffset localTime)
            => localTime.UtcDateTime.ToOADate() + 2415018.5 - J2000;

        /// <summary>
        /// The sidereal angle is 280.16° at d = 0 and advances 360.9856235° per day. Subtracting lw
        /// converts it to local sidereal time.
        /// </summary>
        private static double SiderealTime(double d, double lw)
            => Rad * (280.16 + 360.9856235 * d) - lw;

        /// <summary>
        /// Atan2 returns values in (−π, π], and the result is not wrapped to 0..2π.
        /// </summary>
        private static double RightAscension(double l, double b, double eps)
            => Math.Atan2(Math.Sin(l) * Math.Cos(eps) - Math.Tan(b) * Math.Sin(eps), Math.Cos(l));

        private static double Declination(double l, double b, double eps)
            => Math.Asin(Math.Sin(b) * Math.Cos(eps) + Math.Cos(b) * Math.Sin(eps) * Math.Sin(l));

        /// <summary>
        /// The result is measured from the South and grows toward the West. ToResult converts it to
        /// the North-based, clockwise convention.
        /// </summary>
        private static double Azimuth(double H, double phi, double dec)
            => Math.Atan2(Math.Sin(H), Math.Cos(H) * Math.Sin(phi) - Math.Tan(dec) * Math.Cos(phi));

        private static double Altitude(double H, double phi, double dec)
            => Math.Asin(Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(H));

        private static (double rightAscension, double declination) SunEquatorialCoordinates(double d)
        {
            // The Sun's ecliptic latitude is taken as zero, which is why RightAscension and
            // Declination receive b = 0 below.
            double T = d / 36525.0;
            double l0 = Poly(T, 280.46646, 36000.76983, 0.0003032);
            double m = Rad * Poly(T, 357.52911, 35999.05029, -0.0001537);
            double equationOfCenter =
                (1.914602 - 0.004817 * T - 0.000014 * T * T) * Math.Sin(m) +
                (0.019993 - 0.000101 * T) * Math.Sin(2 * m) +
                0.000289 * Math.Sin(3 * m);
            double lambdaDeg = l0 + equationOfCenter;

            double omega = Rad * (125.04 - 1934.136 * T);
            // The constant and the two omega terms turn the geometric longitude and the mean
            // obliquity into apparent values.
            double apparentLambdaDeg = lambdaDeg - 0.00569 - 0.00478 * Math.Sin(omega);
            double epsDeg = ObliquiteMoyenneDeg(T) + 0.00256 * Math.Cos(omega);
            double l = apparentLambdaDeg * Rad;
            double eps = epsDeg * Rad;

            return (RightAscension(l, 0, eps), Declination(l, 0, eps));
        }

        /// <summary>Obliquité moyenne de l'écliptique ε₀, en degrés, pour le siècle julien T
        /// (Jean Meeus, Astronomical Algorithms, éq. 22.2) :
        ///   ε₀(T) = 23°26'21,448" − 46,8150"·T − 0,00059″·T² + 0,001813″·T³</summary>
        private static double ObliquiteMoyenneDeg(double T)
            => (84381.448 - 46.815 * T - 0.00059 * T * T + 0.001813 * T * T * T) / 3600.0;

        /// <summary>
        /// This method converts with the fixed ObliquityEcliptic constant, not with the T-dependent
        /// value used for the Sun, so editing one does not affect the other.
        /// </summary>
        private static (double rightAscension, double declination, double distanceGeocentriqueKm) MoonEquatorialCoordinates(double d)
        {
            double T = d / 36525.0;
            double longitudeMoyenneLuneDeg = Poly(T, 218.3164477, 481267.88123421, -0.0015786, 1.855835e-6, -1.53388349e-8);
            double elongationMoyenneDeg = Poly(T, 297.8501921, 445267.1114034, -0.0018819, 1.83194472e-6, -8.84447e-9);
            double anomalieMoyenneSoleilDeg = Poly(T, 357.5291092, 35999.0502909, -0.0001536, 4.08329931e-8);
            double anomalieMoyenneLuneDeg = Poly(T, 134.9633964, 477198.8675055, 0.0087414, 1.43474081e-5, -6.79717238e-8);
            double argumentLatitudeMoyenneDeg = Poly(T, 93.272095, 483202.0175233, -0.0036539, -2.83607487e-7, 1.15833246e-9);

            double a1 = 119.75 + 131.849 * T;
            double a2 = 53.09 + 479264.29 * T;
            double a3 = 313.45 + 481266.484 * T;
            // e is 1 at T = 0. Terms whose M is ±1 are multiplied by e, and terms whose M is ±2 by
            // e².
            double e = 1.0 - 0.002516 * T - 7.4e-6 * T * T;

            double longitudeDeg = 0.0;
            double latitudeDeg = 0.0;
            double distanceM = 0.0;

            // Longitude coefficients are in millionths of a degree and distance coefficients in
            // metres. A row with a zero coefficient adds to only one of the two sums.
            foreach (var (dDeg, mDeg, mPrimeDeg, fDeg, coefficientLongitude, coefficientDistance) in TermesLongitudeDistance)
            {
                double eAjust = Math.Pow(e, Math.Abs(mDeg));
                double arg = Rad * (dDeg * elongationMoyenneDeg + mDeg * anomalieMoyenneSoleilDeg + mPrimeDeg * anomalieMoyenneLuneDeg + fDeg * argumentLatitudeMoyenneDeg);
                longitudeDeg += coefficientLongitude * eAjust * Math.Sin(arg);
                distanceM += coefficientDistance * eAjust * Math.Cos(arg);
            }

            foreach (var (dDeg, mDeg, mPrimeDeg, fDeg, coefficientLatitude) in TermesLatitude)
            {
                double eAjust = Math.Pow(e, Math.Abs(mDeg));
                double arg = Rad * (dDeg * elongationMoyenneDeg + mDeg * anomalieMoyenneSoleilDeg + mPrimeDeg * anomalieMoyenneLuneDeg + fDeg * argumentLatitudeMoyenneDeg);
                latitudeDeg += coefficientLatitude * eAjust * Math.Sin(arg);
            }

            // Termes additionnels (Astronomical Algorithms, 2e éd., pp. 342-343).
            longitudeDeg += 3958 * Math.Sin(Rad * a1)
                          + 1962 * Math.Sin(Rad * (longitudeMoyenneLuneDeg - argumentLatitudeMoyenneDeg))
                          + 318 * Math.Sin(Rad * a2);

            latitudeDeg += -2235 * Math.Sin(Rad * longitudeMoyenneLuneDeg)
                         + 382 * Math.Sin(Rad * a3)
                         + 175 * Math.Sin(Rad * (a1 - argumentLatitudeMoyenneDeg))
                         + 175 * Math.Sin(Rad * (a1 + argumentLatitudeMoyenneDeg))
                         + 127 * Math.Sin(Rad * (longitudeMoyenneLuneDeg - anomalieMoyenneLuneDeg))
                         - 115 * Math.Sin(Rad * (longitudeMoyenneLuneDeg + anomalieMoyenneLuneDeg));

            // Example: a periodic sum of 6288774 shifts the mean longitude by 6.288774°.
            double lambdaDeg = longitudeMoyenneLuneDeg + longitudeDeg * 1e-6;
            double betaDeg = latitudeDeg * 1e-6;
            // 385000.56 km is the mean distance, and distanceM is converted from metres.
            double distanceKm = 385000.56 + distanceM / 1000.0;

            double lambdaRad = lambdaDeg * Rad;
            double betaRad = betaDeg * Rad;

            double ascensionDroite = RightAscension(lambdaRad, betaRad, ObliquityEcliptic);
            double declinaison = Declination(lambdaRad, betaRad, ObliquityEcliptic);

            return (ascensionDroite, declinaison, distanceKm);
        }

        /// <summary>Polynôme défini en puissances successives de T (c0 + c1·T + c2·T² + ...).</summary>
        private static double Poly(double t, params double[] coefficients)
        {
            // Coefficients are listed in ascending powers. For example, Poly(2, 1, 3, 5) = 1 + 3·2
            // + 5·4 = 27, and an empty list yields 0.
            double result = 0;
            double poweredT = 1;
            foreach (double coefficient in coefficients)
            {
                result += coefficient * poweredT;
                poweredT *= t;
            }
            return result;
        }

        /// <summary>Atmosphère standard (ICAO) : pression en mbar à l'altitude donnée, en mètres.</summary>
        private static double PressionAtmospherique(double altitudeM)
        {
            // Formule barométrique internationale standard (atmosphère standard ICAO), valide jusqu'à 11 km.
            return 1013.25 * Math.Pow(1 - 2.25577e-5 * altitudeM, 5.25588);
        }

        /// <summary>Atmosphère standard (ICAO) : température en °C à l'altitude donnée, en mètres.</summary>
        private static double TemperatureAtmospherique(double altitudeM)
        {
            // Gradient atmosphérique standard (atmosphère standard ICAO), jusqu'à 11 km.
            return 15.0 - 0.0065 * altitudeM;
        }

        /// <summary>Réfraction atmosphérique (radians) d'un astre à l'altitude apparente donnée,
        /// ajustée pour la pression et la température locales calculées depuis l'altitude du lieu.</summary>
        private static double AtmosphericRefraction(double altitudeRad, double altitudeObservateurM)
        {
            // Any altitude below the horizon is handled as 0, so bodies under the horizon receive
            // the horizon refraction.
            double alt = altitudeRad;
            // Approximation standard en radians, non corrigée de la pression/température.
            if (alt < 0) alt = 0; // non défini si l'astre est sous l'horizon

            // At alt = 0 this gives 0.0002967 / tan(0.03511) ≈ 0.0084 rad, or about 0.48°, and the
            // value falls quickly as alt rises.
            double refractionStandard = 0.0002967 / Math.Tan(alt + 0.00312536 / (alt + 0.08901179));

            // At 1000 m, the pressure is about 898.75 mbar and the temperature 8.5 °C. The
            // pressure base 1 − 2.25577e-5·h becomes negative above about 44331 m, where Math.Pow
            // returns NaN.
            double pression = PressionAtmospherique(altitudeObservateurM);
            double temperature = TemperatureAtmospherique(altitudeObservateurM);
            // The factor equals 1 at 1010 mbar and 10 °C. It is about 0.9858 at sea level (1013.25
            // mbar, 15 °C) and about 0.8946 at 1000 m.
            double facteurCorrection = (pression / 1010.0) * (283.0 / (273.0 + temperature));

            return refractionStandard * facteurCorrection;
        }

        /// <summary>
        /// Examples of the conversion: a South-based 0 becomes 180 (South), −90 becomes 90 (East),
        /// and ±180 becomes 0 (North).
        /// </summary>
        private static HorizontalPosition ToResult(double altitudeRad, double azimuthFromSouthRad)
        {
            double altDeg = altitudeRad / Rad;
            // Conventions géographique : repère astronomique (Sud = zéro, ouest = 90) -> azimut compté
            // depuis le Nord dans le sens horaire (0 = Nord, 90 = Est, 180 = Sud, 270 = Ouest).
            double azDeg = (azimuthFromSouthRad / Rad + 180.0) % 360.0;
            if (azDeg < 0) azDeg += 360.0;

            return new HorizontalPosition(altDeg, azDeg);
        }

        // ------------------------------------------------------------------
        // Coefficients de Meeus, chapitre 47 (Astronomical Algorithms, 2e éd., pp. 338-342)

        /// <summary>(D, M, M', F, coefficient de longitude, coefficient de distance).</summary>
        private static readonly (int, int, int, int, int, int)[] TermesLongitudeDistance =
        {
            (0, 0, 1, 0, 6288774, -20905355),
            (2, 0, -1, 0, 1274027, -3699111),
            (2, 0, 0, 0, 658314, -2955968),
            (0, 0, 2, 0, 213618, -569925),
            (0, 1, 0, 0, -185116, 48888),
            (0, 0, 0, 2, -114332, -3149),
            (2, 0, -2, 0, 58793, 246158),
            (2, -1, -1, 0, 57066, -152138),
            (2, 0, 1, 0, 53322, -170733),
            (2, -1, 0, 0, 45758, -204586),
            (0, 1, -1, 0, -40923, -129620),
            (1, 0, 0, 0, -34720, 108743),
            (0, 1, 1, 0, -30383, 104755),
            (2, 0, 0, -2, 15327, 10321),
            (0, 0, 1, 2, -12528, 0),
            (0, 0, 1, -2, 10980, 79661),
            (4, 0, -1, 0, 10675, -34782),
            (0, 0, 3, 0, 10034, -23210),
            (4, 0, -2, 0, 8548, -21636),
            (2, 1, -1, 0, -7888, 24208),
            (2, 1, 0, 0, -6766, 30824),
            (1, 0, -1, 0, -5163, -8379),
            (1, 1, 0, 0, 4987, -16675),
            (2, -1, 1, 0, 4036, -12831),
            (2, 0, 2, 0, 3994, -10445),
            (4, 0, 0, 0, 3861, -11650),
            (2, 0, -3, 0, 3665, 14403),
            (0, 1, -2, 0, -2689, -7003),
            (2, 0, -1, 2, -2602, 0),
            (2, -1, -2, 0, 2390, 10056),
            (1, 0, 1, 0, -2348, 6322),
            (2, -2, 0, 0, 2236, -9884),
            (0, 1, 2, 0, -2120, 5751),
            (0, 2, 0, 0, -2069, 0),
            (2, -2, -1, 0, 2048, -4950),
            (2, 0, 1, -2, -1773, 4130),
            (2, 0, 0, 2, -1595, 0),
            (4, -1, -1, 0, 1215, -3958),
            (0, 0, 2, 2, -1110, 0),
            (3, 0, -1, 0, -892, 3258),
            (2, 1, 1, 0, -810, 2616),
            (4, -1, -2, 0, 759, -1897),
            (0, 2, -1, 0, -713, -2117),
            (2, 2, -1, 0, -700, 2354),
            (2, 1, -2, 0, 691, 0),
            (2, -1, 0, -2, 596, 0),
            (4, 0, 1, 0, 549, -1423),
            (0, 0, 4, 0, 537, -1117),
            (4, -1, 0, 0, 520, -1571),
            (1, 0, -2, 0, -487, -1739),
            (2, 1, 0, -2, -399, 0),
            (0, 0, 2, -2, -381, -4421),
            (1, 1, 1, 0, 351, 0),
            (3, 0, -2, 0, -340, 0),
            (4, 0, -3, 0, 330, 0),
            (2, -1, 2, 0, 327, 0),
            (0, 2, 1, 0, -323, 1165),
            (1, 1, -1, 0, 299, 0),
            (2, 0, 3, 0, 294, 0),
            (2, 0, -1, -2, 0, 8752),
        };

        /// <summary>(D, M, M', F, coefficient de latitude).</summary>
        private static readonly (int, int, int, int, int)[] TermesLatitude =
        {
            (0, 0, 0, 1, 5128122),
            (0, 0, 1, 1, 280602),
            (0, 0, 1, -1, 277693),
            (2, 0, 0, -1, 173237),
            (2, 0, -1, 1, 55413),
            (2, 0, -1, -1, 46271),
            (2, 0, 0, 1, 32573),
            (0, 0, 2, 1, 17198),
            (2, 0, 1, -1, 9266),
            (0, 0, 2, -1, 8822),
            (2, -1, 0, -1, 8216),
            (2, 0, -2, -1, 4324),
            (2, 0, 1, 1, 4200),
            (2, 1, 0, -1, -3359),
            (2, -1, -1, 1, 2463),
            (2, -1, 0, 1, 2211),
            (2, -1, -1, -1, 2065),
            (0, 1, -1, -1, -1870),
            (4, 0, -1, -1, 1828),
            (0, 1, 0, 1, -1794),
            (0, 0, 0, 3, -1749),
            (0, 1, -1, 1, -1565),
            (1, 0, 0, 1, -1491),
            (0, 1, 1, 1, -1475),
            (0, 1, 1, -1, -1410),
            (0, 1, 0, -1, -1344),
            (1, 0, 0, -1, -1335),
            (0, 0, 3, 1, 1107),
            (4, 0, 0, -1, 1021),
            (4, 0, -1, 1, 833),
            (0, 0, 1, -3, 777),
            (4, 0, -2, 1, 671),
            (2, 0, 0, -3, 607),
            (2, 0, 2, -1, 596),
            (2, -1, 1, -1, 491),
            (2, 0, -2, 1, -451),
            (0, 0, 3, -1, 439),
            (2, 0, 2, 1, 422),
            (2, 0, -3, -1, 421),
            (2, 1, -1, 1, -366),
            (2, 1, 0, 1, -351),
            (4, 0, 0, 1, 331),
            (2, -1, 1, 1, 315),
            (2, -2, 0, -1, 302),
            (0, 0, 1, 3, -283),
            (2, 1, 1, -1, -229),
            (1, 1, 0, -1, 223),
            (1, 1, 0, 1, 223),
            (0, 1, -2, -1, -220),
            (2, 1, -1, -1, -220),
            (1, 0, 1, 1, -185),
            (2, -1, -2, -1, 181),
            (0, 1, 2, 1, -177),
            (4, 0, -2, -1, 176),
            (4, -1, -1, -1, 166),
            (1, 0, 1, -1, -164),
            (4, 0, 1, -1, 132),
            (1, 0, -1, -1, -119),
            (4, -1, 0, -1, 115),
            (2, -2, 0, 1, 107),
        };
    }
}
