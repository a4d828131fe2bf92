namespace Ixnenor.NORMELOR.MilaTor
{
   /// <summary>
   /// Contract for a point-of-sale weighing scale driver; callers check GetLastResult or
   /// GetLastError after a call, since methods here return no status.
   /// </summary>
   public interface BizOposScaleInterface
    {
       void Initialize();
       void SetLog( bool bEnable ); // logging einschalten
       void SetPrice( double price); // Preis setzen
       /// <summary>
       /// Tare is cleared by every ZeroScale, so set it again after zeroing.
       /// </summary>
       void SetTare( int weight ); // Tara eigent., wird bei jedem ZeroScale zurückgesetzt
       int GetTare(); //aktuelle Tara wird gemeldet
       double ReadWeight(); // aktuelles Gewicht holen, ZeroScale und ZeroLive können dabei durchgeführt werden
       double LiveWeight(); // aktuelles Gewicht holen, ZeroScale und ZeroLive können dabei durchgeführt werden
       double GetCurrentWeight();
       void   ZeroScale();
       void Close();	
       int GetLastResult(); // letztes Ergebnis abfragen wird beim FehlerFall gesetzt
       string GetLastError(); //letzten Fehler abfragen, von GetLastResult
       int GetCurrentScaleState();// ob Waage bereit ist zur Wägung

       /// <summary>
       /// Returns weight and readiness state from one call.
       /// </summary>
       void GetCurrentWeightAndState( out double weight, out int state);
    }
}
