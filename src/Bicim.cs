namespace ALMERO.Belge;

/// <summary>Yatay hizalama (Sol/Orta/Sag/IkiYana).</summary>
public enum Hiza { Sol, Orta, Sag, IkiYana }

/// <summary>Kağıt ölçüsü seçenekleri - A4 ile 58 ve 80 mm termal fiş kağıtları.</summary>
public enum SayfaBoyutu { A4, Fis80mm, Fis58mm }
