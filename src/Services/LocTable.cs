/*
 * Builds, once, a lookup table from each German interface text to its English, French, Spanish and
 * Italian renderings, and exposes it through one public static field. The field's initializer
 * calls the private builder, which creates a dictionary that compares keys ordinally, fills it
 * through a local helper that captures that dictionary, and returns it. Entries range from single
 * words, menu and button captions and whole dialog messages to fragments that begin or end with
 * spaces, colons or line breaks, composite-format templates with numbered placeholders, and
 * file-dialog filter strings. Nothing in the class looks texts up; it only holds the data.
 */
namespace ElroTro.Services;

/// <summary>
/// Gettextartige Übersetzungstabelle: Schlüssel = deutscher Originaltext,
/// Werte = [E, F, S, I].
/// </summary>
internal static class LocTable
{
    /// <summary>
    /// The runtime's type initializer sets this once, on first use of the class, so every reader
    /// gets the same fully built instance. readonly only stops the field from being reassigned. The
    /// dictionary and each four-element array stay mutable, so a write through Map would change the
    /// texts seen everywhere. Arrays are indexed 0 English, 1 French, 2 Spanish and 3 Italian. For
    /// example, Map["Speichern"][2] is "Guardar" and Map["Speichern"][1] is "Enregistrer".
    /// </summary>
    public static readonly Dictionary<string, string[]> Map = Build();

    /// <summary>
    /// Fills the dictionary with one helper call per text, in source order, and returns it; the
    /// field initializer above is its only caller. Order matters when a German key is listed more
    /// than once. Several short keys such as "Schließen", "Name" and "Diashow" recur with the same
    /// texts. A key whose repeated rows differ keeps the texts of its last row. The section
    /// comments only group entries by screen or dialog and have no effect on lookup.
    /// </summary>
    private static Dictionary<string, string[]> Build()
    {
        // Ordinal comparison matches keys by exact UTF-16 code units, with no culture rules. Case,
        // the typographic quotes „ “, the spaced dash –, the ellipsis character and any leading or
        // trailing space all count. So "Als Standard" and "Als Standard …" are separate entries. A
        // key typed with straight quotes or three periods would not match its typographic
        // counterpart. An umlaut written as base letter plus combining mark would also differ from
        // the precomposed form.
        var d = new Dictionary<string, string[]>(StringComparer.Ordinal);

        // Local helper that captures d, so it can only be called inside Build. Its parameter order
        // fixes the array layout: English, French, Spanish, Italian. All five parameters are plain
        // strings, so arguments passed in another order would compile and silently swap languages
        // for that key.
        void A(string de, string en, string fr, string es, string it)
        {
            // Writes through the indexer, not Add, so a repeated key replaces the earlier array
            // instead of throwing an ArgumentException. Such an exception would end Build and,
            // with it, the type initializer. Each call allocates a fresh array, so no two keys
            // share one, even when their texts are equal.
            d[de] = [en, fr, es, it];
        }

        // ---- Einstellungen: Dialogtitel & Dateizuordnungen-Reiter ----
        A("Dateizuordnungen", "File associations", "Associations de fichiers", "Asociaciones de archivos", "Associazioni file");
        // Program names inside a text stay verbatim in all four translations; only the surrounding
        // words change. Here "für" becomes "for", "pour", "para" and "per", followed by the same
        // name.
        A("Dateizuordnungen für ElroTro", "File associations for ElroTro", "Associations de fichiers pour ElroTro", "Asociaciones de archivos para ElroTro", "Associazioni file per ElroTro");
        // The button names quoted in this text reuse, per language, the exact translation of the
        // matching button entry. In English they are “Register” and “Set as default …”. In French
        // they are « Enregistrer » and « Définir par défaut … », and the Spanish and Italian texts
        // match in the same way. Changing a button's translation calls for the same change here,
        // or the hint names a button that reads differently. As a key, the whole paragraph must
        // match a lookup character for character.
        A("Wähle die Bildformate aus und klicke „Registrieren“. ElroTro trägt sich dann für den aktuellen Benutzer ein (ohne Administratorrechte) und behält die Windows-Vorschau im Explorer (Große/Mittlere Symbole) bei. Windows erlaubt es Programmen nicht mehr, den Standard still zu setzen – den letzten Schritt bestätigst du in den Windows-Einstellungen oder pro Endung über „Als Standard …“.",
          "Select the image formats and click “Register”. ElroTro then registers itself for the current user (no administrator rights needed) and keeps the Windows preview in Explorer (large/medium icons). Windows no longer allows programs to set the default silently – you confirm the last step in Windows Settings or per extension via “Set as default …”.",
          "Sélectionnez les formats d’image et cliquez sur « Enregistrer ». ElroTro s’enregistre alors pour l’utilisateur actuel (sans droits d’administrateur) et conserve l’aperçu Windows dans l’Explorateur (grandes/moyennes icônes). Windows n’autorise plus les programmes à définir l’application par défaut en silence – vous confirmez la dernière étape dans les paramètres Windows ou par extension via « Définir par défaut … ».",
          "Seleccione los formatos de imagen y haga clic en «Registrar». ElroTro se registrará para el usuario actual (sin derechos de administrador) y conservará la vista previa de Windows en el Explorador (iconos grandes/medianos). Windows ya no permite que los programas establezcan el valor predeterminado en silencio: el último paso se confirma en la Configuración de Windows o por extensión mediante «Establecer como predeterminado …».",
          "Seleziona i formati immagine e fai clic su «Registra». ElroTro si registra per l’utente corrente (senza diritti di amministratore) e mantiene l’anteprima di Windows in Esplora file (icone grandi/medie). Windows non consente più ai programmi di impostare l’app predefinita in modo silenzioso: l’ultimo passaggio si conferma nelle Impostazioni di Windows o per estensione tramite «Imposta come predefinita …».");
        A("Alle wählen", "Select all", "Tout sélectionner", "Seleccionar todo", "Seleziona tutto");
        // One German word gets one fixed set of forms, whatever it refers to. "Keine" maps to the
        // masculine "Aucun", "Ninguno" and "Nessuno" wherever it is looked up. The single word
        // "Alle" further down is its own key, with the feminine plural "Todas" and "Tutte".
        A("Keine", "None", "Aucun", "Ninguno", "Nessuno");
        A("Nur Nicht-ElroTro", "Only non-ElroTro", "Seulement hors ElroTro", "Solo los que no son de ElroTro", "Solo non-ElroTro");
        A("Als Standard …", "Set as default …", "Définir par défaut …", "Establecer como predeterminado …", "Imposta come predefinita …");
        A("Miniaturen für PSD/RAW/Affinity/EPS …", "Thumbnails for PSD/RAW/Affinity/EPS …", "Miniatures pour PSD/RAW/Affinity/EPS …", "Miniaturas para PSD/RAW/Affinity/EPS …", "Miniature per PSD/RAW/Affinity/EPS …");
        A("Registrierung entfernen", "Remove registration", "Supprimer l’enregistrement", "Quitar registro", "Rimuovi registrazione");
        A("Windows-Standard-Apps öffnen", "Open Windows default apps", "Ouvrir les applications par défaut de Windows", "Abrir aplicaciones predeterminadas de Windows", "Apri app predefinite di Windows");
        // French "Enregistrer" is the value both here and for "Speichern". Values need not be
        // unique, because the table is keyed by German only.
        A("Registrieren", "Register", "Enregistrer", "Registrar", "Registra");
        // This key recurs with identical texts in the about-dialog section. The later call
        // overwrites this one, so editing only this row would change nothing.
        A("Schließen", "Close", "Fermer", "Cerrar", "Chiudi");

        // ---- Metadaten-Dialog ----
        A("Wiedergabe", "Playback", "Lecture", "Reproducción", "Riproduzione");
        // This caption and "Persönliche Informationen (Metadaten) entfernen …" in the context-menu
        // section are independent keys, each with its own four texts.
        A("Persönliche Informationen entfernen", "Remove personal information", "Supprimer les informations personnelles", "Quitar información personal", "Rimuovi informazioni personali");
        // Punctuation inside a translation need not mirror the key. The German spaced dash becomes
        // a colon in Spanish, and the other three languages keep the dash.
        A("Alle Metadaten entfernen (empfohlen) – JPEG und PNG verlustfrei, ohne Neukomprimierung", "Remove all metadata (recommended) – JPEG and PNG lossless, no recompression", "Supprimer toutes les métadonnées (recommandé) – JPEG et PNG sans perte, sans recompression", "Quitar todos los metadatos (recomendado): JPEG y PNG sin pérdida, sin recompresión", "Rimuovi tutti i metadati (consigliato) – JPEG e PNG senza perdita, senza ricompressione");
        // The five texts sit on separate source lines only because they are separate arguments.
        // Each is one string literal, so neither key nor translations contain a line break.
        A("Nur persönliche Angaben entfernen (GPS-Standort, Seriennummern, Besitzer/Autor, Kommentare, IPTC, XMP) – Kamera & Aufnahmedaten bleiben; Bild wird neu kodiert",
          "Remove personal data only (GPS location, serial numbers, owner/author, comments, IPTC, XMP) – camera & shooting data are kept; image is re-encoded",
          "Supprimer uniquement les données personnelles (position GPS, numéros de série, propriétaire/auteur, commentaires, IPTC, XMP) – les données de l’appareil et de prise de vue sont conservées ; l’image est réencodée",
          "Quitar solo los datos personales (ubicación GPS, números de serie, propietario/autor, comentarios, IPTC, XMP): se conservan los datos de cámara y toma; la imagen se recodifica",
          "Rimuovi solo i dati personali (posizione GPS, numeri di serie, proprietario/autore, commenti, IPTC, XMP) – i dati di fotocamera e scatto restano; l’immagine viene ricodificata");
        A("Farbprofil (ICC) behalten", "Keep color profile (ICC)", "Conserver le profil colorimétrique (ICC)", "Conservar perfil de color (ICC)", "Mantieni profilo colore (ICC)");
        A("Ausrichtung behalten (Bild bleibt richtig herum)", "Keep orientation (image stays upright)", "Conserver l’orientation (l’image reste droite)", "Conservar orientación (la imagen se mantiene derecha)", "Mantieni orientamento (l’immagine resta dritta)");
        // The file-name suffix in the quoted example is itself translated per language:
        // "_cleaned", "_nettoye", "_limpio" and "_ripulito". The typographic quotes around it
        // follow each language's style.
        A("Als Kopie speichern („…_bereinigt“)", "Save as copy (“…_cleaned”)", "Enregistrer une copie (« …_nettoye »)", "Guardar como copia («…_limpio»)", "Salva come copia («…_ripulito»)");
        A("Original überschreiben", "Overwrite original", "Écraser l’original", "Sobrescribir el original", "Sovrascrivi l’originale");

        // ---- Allgemein & Anzeige ----
        A("Entfernen", "Remove", "Supprimer", "Quitar", "Rimuovi");
        // This bare form and "Einstellungen …" in the context menu are separate keys. A lookup
        // with the ellipsis never reaches this entry, and a lookup without it never reaches the
        // other.
        A("Einstellungen", "Settings", "Paramètres", "Configuración", "Impostazioni");
        A("Anzeige", "Display", "Affichage", "Visualización", "Visualizzazione");
        A("Abdunklung im Vollbild (Deckkraft)", "Dimming in fullscreen (opacity)", "Assombrissement en plein écran (opacité)", "Oscurecimiento en pantalla completa (opacidad)", "Oscuramento a schermo intero (opacità)");
        A("Fenstermodus halbtransparent (nach Neustart)", "Semi-transparent window mode (after restart)", "Mode fenêtre semi-transparent (après redémarrage)", "Modo ventana semitransparente (tras reiniciar)", "Modalità finestra semitrasparente (dopo il riavvio)");
        A("Deckkraft im Fenstermodus", "Opacity in window mode", "Opacité en mode fenêtre", "Opacidad en modo ventana", "Opacità in modalità finestra");
        A("Kleine Bilder im Fenster auf Fenstergröße vergrößern", "Enlarge small images to window size", "Agrandir les petites images à la taille de la fenêtre", "Ampliar imágenes pequeñas al tamaño de la ventana", "Ingrandisci le immagini piccole alla dimensione della finestra");
        A("Vorschauleiste und Bedienelemente automatisch ausblenden", "Auto-hide filmstrip and controls", "Masquer automatiquement la bande de miniatures et les commandes", "Ocultar automáticamente la tira de miniaturas y los controles", "Nascondi automaticamente la barra delle anteprime e i controlli");
        // The unit "(ms)" is kept unchanged in every language; only the verb phrase is translated.
        A("Ausblenden nach (ms)", "Hide after (ms)", "Masquer après (ms)", "Ocultar tras (ms)", "Nascondi dopo (ms)");
        A("Größe der Vorschaubilder", "Thumbnail size", "Taille des miniatures", "Tamaño de las miniaturas", "Dimensione delle anteprime");

        // ---- Diashow ----
        A("Diashow", "Slideshow", "Diaporama", "Presentación", "Presentazione");
        A("Sekunden pro Bild", "Seconds per image", "Secondes par image", "Segundos por imagen", "Secondi per immagine");
        A("Am Ende von vorn beginnen", "Loop at the end", "Recommencer à la fin", "Volver al principio al terminar", "Ricomincia alla fine");
        A("Diashow im Vollbild starten", "Start slideshow in fullscreen", "Lancer le diaporama en plein écran", "Iniciar la presentación en pantalla completa", "Avvia la presentazione a schermo intero");

        // ---- Leistung & Bildbearbeitung ----
        A("Leistung", "Performance", "Performances", "Rendimiento", "Prestazioni");
        A("Hardwarebeschleunigung (DirectX/GPU) für die Darstellung", "Hardware acceleration (DirectX/GPU) for rendering", "Accélération matérielle (DirectX/GPU) pour l’affichage", "Aceleración por hardware (DirectX/GPU) para la visualización", "Accelerazione hardware (DirectX/GPU) per la visualizzazione");
        A("OpenCL für ImageMagick (WebP/AVIF/HEIC/PSD …) – optional", "OpenCL for ImageMagick (WebP/AVIF/HEIC/PSD …) – optional", "OpenCL pour ImageMagick (WebP/AVIF/HEIC/PSD …) – facultatif", "OpenCL para ImageMagick (WebP/AVIF/HEIC/PSD …): opcional", "OpenCL per ImageMagick (WebP/AVIF/HEIC/PSD …) – opzionale");
        A("Änderungen an OpenCL wirken ab dem nächsten Programmstart.", "Changes to OpenCL take effect at the next program start.", "Les modifications d’OpenCL prennent effet au prochain démarrage du programme.", "Los cambios de OpenCL surten efecto en el próximo inicio del programa.", "Le modifiche a OpenCL hanno effetto dal prossimo avvio del programma.");
        A("Bildbearbeitung (Übergabe)", "Image editor (handover)", "Retouche d’image (transfert)", "Edición de imágenes (traspaso)", "Editor di immagini (passaggio)");
        A("Affinity automatisch suchen", "Find Affinity automatically", "Rechercher Affinity automatiquement", "Buscar Affinity automáticamente", "Cerca Affinity automaticamente");

        // ---- OCR-Sprachen ----
        A("Texterkennung (OCR)", "Text recognition (OCR)", "Reconnaissance de texte (OCR)", "Reconocimiento de texto (OCR)", "Riconoscimento del testo (OCR)");
        // The single word "Sprache" and the longer "Sprache der Oberfläche" are distinct keys.
        // Each must be looked up with its full text.
        A("Sprache", "Language", "Langue", "Idioma", "Lingua");
        // The language codes in parentheses are kept as DE/EN/FR/ES/IT in every translation, not
        // localized.
        A("Fehlende OCR-Sprachpakete installieren (DE/EN/FR/ES/IT) …", "Install missing OCR language packs (DE/EN/FR/ES/IT) …", "Installer les modules de langue OCR manquants (DE/EN/FR/ES/IT) …", "Instalar los paquetes de idioma OCR que faltan (DE/EN/FR/ES/IT) …", "Installa i pacchetti lingua OCR mancanti (DE/EN/FR/ES/IT) …");

        // ---- Upload-Ziel-Dialog ----
        A("Abbrechen", "Cancel", "Annuler", "Cancelar", "Annulla");
        A("Ziel bearbeiten", "Edit destination", "Modifier la destination", "Editar destino", "Modifica destinazione");
        A("Name", "Name", "Nom", "Nombre", "Nome");
        A("Art des Ziels", "Destination type", "Type de destination", "Tipo de destino", "Tipo di destinazione");
        // The service names in the parentheses stay the same in every language. Only the German
        // "z. B." becomes "e.g.", "p. ex.", "p. ej." and "ad es.", and "Ordner / Laufwerk /
        // UNC-Pfad" is translated word by word.
        A("Ordner / Laufwerk / UNC-Pfad (z. B. Sync-Ordner von Resilio, pCloud, OneDrive, Nextcloud)",
          "Folder / drive / UNC path (e.g. sync folder of Resilio, pCloud, OneDrive, Nextcloud)",
          "Dossier / lecteur / chemin UNC (p. ex. dossier de synchronisation Resilio, pCloud, OneDrive, Nextcloud)",
          "Carpeta / unidad / ruta UNC (p. ej. carpeta de sincronización de Resilio, pCloud, OneDrive, Nextcloud)",
          "Cartella / unità / percorso UNC (ad es. cartella di sincronizzazione di Resilio, pCloud, OneDrive, Nextcloud)");
        A("WebDAV (z. B. Nextcloud)", "WebDAV (e.g. Nextcloud)", "WebDAV (p. ex. Nextcloud)", "WebDAV (p. ej. Nextcloud)", "WebDAV (ad es. Nextcloud)");
        // Protocol acronyms stay as they are, and only the connecting preposition changes: "over",
        // "sur", "sobre", "su".
        A("FTPS (FTP über TLS)", "FTPS (FTP over TLS)", "FTPS (FTP sur TLS)", "FTPS (FTP sobre TLS)", "FTPS (FTP su TLS)");
        // Every translation here equals the key itself. The entry still gives the key its own
        // four-element array like any other.
        A("SFTP (SSH)", "SFTP (SSH)", "SFTP (SSH)", "SFTP (SSH)", "SFTP (SSH)");
        A("Ordner", "Folder", "Dossier", "Carpeta", "Cartella");
        A("Zielverzeichnis auf dem Server", "Target directory on the server", "Répertoire cible sur le serveur", "Directorio de destino en el servidor", "Directory di destinazione sul server");
        // "Standard" in this label is translated to fit each language's grammar. Italian uses the
        // feminine "predefinita" to agree with "Porta", and the "0" stays as a literal character.
        A("Port (0 = Standard)", "Port (0 = default)", "Port (0 = par défaut)", "Puerto (0 = predeterminado)", "Porta (0 = predefinita)");
        A("Benutzer", "User", "Utilisateur", "Usuario", "Utente");
        // The parenthesised remark is display text only; this class stores labels, not passwords.
        A("Kennwort (verschlüsselt gespeichert)", "Password (stored encrypted)", "Mot de passe (stocké chiffré)", "Contraseña (guardada cifrada)", "Password (salvata cifrata)");
        A("SSH-Schlüsseldatei (optional; Kennwortfeld = Passphrase)", "SSH key file (optional; password field = passphrase)", "Fichier de clé SSH (facultatif ; champ mot de passe = phrase secrète)", "Archivo de clave SSH (opcional; campo de contraseña = frase de contraseña)", "File chiave SSH (opzionale; campo password = passphrase)");
        // The port number 990 stays the same in all translations; only "Implizites" and "Port" are
        // localized.
        A("Implizites FTPS (Port 990)", "Implicit FTPS (port 990)", "FTPS implicite (port 990)", "FTPS implícito (puerto 990)", "FTPS implicito (porta 990)");
        A("Zertifikatsfehler akzeptieren (selbstsignierte Zertifikate – unsicherer)", "Accept certificate errors (self-signed certificates – less secure)", "Accepter les erreurs de certificat (certificats auto-signés – moins sûr)", "Aceptar errores de certificado (certificados autofirmados: menos seguro)", "Accetta errori del certificato (certificati autofirmati – meno sicuro)");
        // The placeholder file name inside the quotes is localized, as "Nom (2)", "Nombre (2)" and
        // "Nome (2)". English keeps "Name (2)" because the word is the same.
        A("Vorhandene Dateien überschreiben (sonst wird „Name (2)“ angelegt)", "Overwrite existing files (otherwise “Name (2)” is created)", "Écraser les fichiers existants (sinon « Nom (2) » est créé)", "Sobrescribir archivos existentes (si no, se crea «Nombre (2)»)", "Sovrascrivi i file esistenti (altrimenti viene creato «Nome (2)»)");
        A("Verbindung testen", "Test connection", "Tester la connexion", "Probar conexión", "Prova connessione");
        A("Speichern", "Save", "Enregistrer", "Guardar", "Salva");
        A("Hochladen / Kopieren", "Upload / Copy", "Téléverser / Copier", "Subir / Copiar", "Carica / Copia");

        // ---- Ziel-Verwalten-Dialog ----
        A("Zielort wählen. Sync-Ordner (Resilio, pCloud, OneDrive, Nextcloud) lassen sich als Laufwerk oder UNC-Pfad anlegen, außerdem WebDAV, FTPS und SFTP.",
          "Choose a destination. Sync folders (Resilio, pCloud, OneDrive, Nextcloud) can be set up as a drive or UNC path; WebDAV, FTPS and SFTP are also supported.",
          "Choisissez une destination. Les dossiers de synchronisation (Resilio, pCloud, OneDrive, Nextcloud) peuvent être définis comme lecteur ou chemin UNC ; WebDAV, FTPS et SFTP sont également pris en charge.",
          "Elija un destino. Las carpetas de sincronización (Resilio, pCloud, OneDrive, Nextcloud) se pueden configurar como unidad o ruta UNC; también se admiten WebDAV, FTPS y SFTP.",
          "Scegli una destinazione. Le cartelle di sincronizzazione (Resilio, pCloud, OneDrive, Nextcloud) possono essere impostate come unità o percorso UNC; sono supportati anche WebDAV, FTPS e SFTP.");
        A("Neu …", "New …", "Nouveau …", "Nuevo …", "Nuovo …");
        A("Bearbeiten …", "Edit …", "Modifier …", "Editar …", "Modifica …");
        // French maps three different German keys to "Supprimer" or a phrase starting with it:
        // "Entfernen", "Löschen" and "Registrierung entfernen". Spanish still distinguishes
        // "Quitar" from "Eliminar", so the German wording choice carries through.
        A("Löschen", "Delete", "Supprimer", "Eliminar", "Elimina");
        // This key has no trailing ellipsis, unlike "Als Standard …" in the file-association
        // section. Its translations are shorter forms such as "Par défaut" and "Predeterminado".
        A("Als Standard", "Set as default", "Par défaut", "Predeterminado", "Predefinito");
        A("Erscheint im Menü als Schnellaktion", "Appears in the menu as a quick action", "Apparaît dans le menu comme action rapide", "Aparece en el menú como acción rápida", "Compare nel menu come azione rapida");
        // "Übertragen" is an independent key from the templates "Übertrage nach „{0}“ …" and
        // "Übertragen nach „{0}“ ✔". A lookup for the single word never reaches either template.
        A("Übertragen", "Transfer", "Transférer", "Transferir", "Trasferisci");

        // ---- Fenster & Ansicht ----
        A("Bild hierher ziehen oder mit Strg+O öffnen", "Drag an image here or open with Ctrl+O", "Faites glisser une image ici ou ouvrez-la avec Ctrl+O", "Arrastre una imagen aquí o ábrala con Ctrl+O", "Trascina qui un’immagine o aprila con Ctrl+O");
        // The same key with the same four texts is listed again further down. That later call
        // determines what is stored, so both rows must be changed together.
        A("Bild konnte nicht geladen werden", "The image could not be loaded", "L’image n’a pas pu être chargée", "No se pudo cargar la imagen", "Impossibile caricare l’immagine");
        A("Im Standardprogramm öffnen", "Open in default program", "Ouvrir dans le programme par défaut", "Abrir en el programa predeterminado", "Apri nel programma predefinito");
        // The quoted button name in the animated AVIF message uses exactly these four
        // translations, e.g. « Ouvrir dans le navigateur » in French. Changing this row means
        // changing that message too.
        A("Im Browser öffnen", "Open in browser", "Ouvrir dans le navigateur", "Abrir en el navegador", "Apri nel browser");
        A("Lädt …", "Loading …", "Chargement …", "Cargando …", "Caricamento …");
        A("Animation abspielen", "Play animation", "Lire l’animation", "Reproducir animación", "Riproduci animazione");
        // Function-key names such as F11 and F5 are kept as is in every language. Only the
        // descriptive words around them change.
        A("Vollbild (F11)", "Fullscreen (F11)", "Plein écran (F11)", "Pantalla completa (F11)", "Schermo intero (F11)");
        A("Menü", "Menu", "Menu", "Menú", "Menu");
        // Key names in parentheses are localized only where the language uses another label.
        // French writes "Échap" for Esc, while English, Spanish and Italian keep "Esc".
        A("Vollbild beenden (Esc)", "Exit fullscreen (Esc)", "Quitter le plein écran (Échap)", "Salir de pantalla completa (Esc)", "Esci dallo schermo intero (Esc)");
        A("Vorheriges Foto (←)", "Previous photo (←)", "Photo précédente (←)", "Foto anterior (←)", "Foto precedente (←)");
        // The space bar gets its local name, "Space", "Espace", "Espacio" or "Spazio", while F5
        // stays unchanged.
        A("Diashow (Leertaste / F5)", "Slideshow (Space / F5)", "Diaporama (Espace / F5)", "Presentación (Espacio / F5)", "Presentazione (Spazio / F5)");
        A("Nächstes Foto (→)", "Next photo (→)", "Photo suivante (→)", "Foto siguiente (→)", "Foto successiva (→)");
        // The German "Umschalt" becomes "Shift", "Maj", "Mayús" and "Maiusc" per language. The
        // letter R stays as is, since it names a key.
        A("Gegen den Uhrzeigersinn drehen (Umschalt+R)", "Rotate counterclockwise (Shift+R)", "Pivoter dans le sens antihoraire (Maj+R)", "Girar en sentido antihorario (Mayús+R)", "Ruota in senso antiorario (Maiusc+R)");
        A("Im Uhrzeigersinn drehen (R)", "Rotate clockwise (R)", "Pivoter dans le sens horaire (R)", "Girar en sentido horario (R)", "Ruota in senso orario (R)");
        // The sign in parentheses must be the same character the lookup uses. Ordinal comparison
        // treats different minus and hyphen characters as different keys.
        A("Verkleinern (−)", "Zoom out (−)", "Réduire (−)", "Reducir (−)", "Riduci (−)");
        A("Zoom", "Zoom", "Zoom", "Zoom", "Zoom");
        A("Vergrößern (+)", "Zoom in (+)", "Agrandir (+)", "Ampliar (+)", "Ingrandisci (+)");
        // All four translations keep the space in "100 %", following the German key, rather than
        // writing "100%".
        A("Einpassen / 100 % (Doppelklick)", "Fit / 100 % (double-click)", "Ajuster / 100 % (double-clic)", "Ajustar / 100 % (doble clic)", "Adatta / 100 % (doppio clic)");
        // This caption names the editor literally. A templated variant, "In {0} bearbeiten
        // (Strg+E)", is a separate key where the editor name comes in as {0}. "Strg" becomes
        // "Ctrl" in all four languages.
        A("In Affinity bearbeiten (Strg+E)", "Edit in Affinity (Ctrl+E)", "Modifier dans Affinity (Ctrl+E)", "Editar en Affinity (Ctrl+E)", "Modifica in Affinity (Ctrl+E)");

        // ---- Text erkennen & schwärzen (OCR) ----
        A("Text erkennen & schwärzen", "Recognize text & redact", "Reconnaître le texte et masquer", "Reconocer texto y tachar", "Riconosci testo e oscura");
        A("Text erkennen (OCR)", "Recognize text (OCR)", "Reconnaître le texte (OCR)", "Reconocer texto (OCR)", "Riconosci testo (OCR)");
        A("Automatisch markieren", "Mark automatically", "Marquer automatiquement", "Marcar automáticamente", "Evidenzia automaticamente");
        A("E-Mail", "Email", "E-mail", "Correo electrónico", "E-mail");
        A("Telefon", "Phone", "Téléphone", "Teléfono", "Telefono");
        A("Adresse", "Address", "Adresse", "Dirección", "Indirizzo");
        // The acronym is identical in all five languages, like the other same-as-key entries.
        A("IBAN", "IBAN", "IBAN", "IBAN", "IBAN");
        A("Web-Adressen", "Web addresses", "Adresses web", "Direcciones web", "Indirizzi web");
        // "Komma-getrennt" only describes the input field; this entry holds no parsing of the
        // terms.
        A("Eigene Begriffe (Komma-getrennt)", "Custom terms (comma-separated)", "Termes personnalisés (séparés par des virgules)", "Términos propios (separados por comas)", "Termini personalizzati (separati da virgole)");
        // This key recurs later, paired with "Zeichnen beenden", with identical texts. The later
        // row is the one stored, so both rows must be changed together.
        A("Rechteck zeichnen", "Draw rectangle", "Dessiner un rectangle", "Dibujar rectángulo", "Disegna rettangolo");
        A("Alle entfernen", "Remove all", "Tout supprimer", "Quitar todo", "Rimuovi tutto");
        // The trailing " …" makes this a different key from "Geschwärzte Kopie speichern" further
        // down. That one has no ellipsis and its own translations.
        A("Geschwärzte Kopie speichern …", "Save redacted copy …", "Enregistrer une copie masquée …", "Guardar copia tachada …", "Salva copia oscurata …");
        A("Erkannten Text kopieren", "Copy recognized text", "Copier le texte reconnu", "Copiar el texto reconocido", "Copia il testo riconosciuto");
        A("Beim Speichern werden die Pixel unter den Rechtecken endgültig durch Schwarz ersetzt; die Datei enthält keine Metadaten des Originals.",
          "When saving, the pixels under the rectangles are permanently replaced with black; the file contains no metadata from the original.",
          "À l’enregistrement, les pixels sous les rectangles sont remplacés définitivement par du noir ; le fichier ne contient aucune métadonnée de l’original.",
          "Al guardar, los píxeles bajo los rectángulos se sustituyen definitivamente por negro; el archivo no contiene metadatos del original.",
          "Al salvataggio i pixel sotto i rettangoli vengono sostituiti definitivamente con il nero; il file non contiene metadati dell’originale.");

        // ---- Dialogtitel ----
        A("SFTP – Hostkey prüfen", "SFTP – verify host key", "SFTP – vérifier la clé d’hôte", "SFTP – comprobar clave de host", "SFTP – verifica chiave host");
        // Dialog titles use a spaced en dash between protocol and subject. The dash is part of the
        // key and of every translation.
        A("SFTP – Hostkey geändert", "SFTP – host key changed", "SFTP – clé d’hôte modifiée", "SFTP – clave de host modificada", "SFTP – chiave host modificata");
        A("ElroTro – unerwarteter Fehler", "ElroTro – unexpected error", "ElroTro – erreur inattendue", "ElroTro – error inesperado", "ElroTro – errore imprevisto");

        // ---- Formatierte Dialog-/MessageBox-Texte (mit Platzhaltern) ----
        A("Unbekannter SFTP-Server\n\n{0}\nSchlüsseltyp: {1}\nFingerprint (SHA256): {2}\n\nDiesem Server vertrauen und den Schlüssel merken?",
          "Unknown SFTP server\n\n{0}\nKey type: {1}\nFingerprint (SHA256): {2}\n\nTrust this server and remember the key?",
          "Serveur SFTP inconnu\n\n{0}\nType de clé : {1}\nEmpreinte (SHA256) : {2}\n\nFaire confiance à ce serveur et mémoriser la clé ?",
          "Servidor SFTP desconocido\n\n{0}\nTipo de clave: {1}\nHuella (SHA256): {2}\n\n¿Confiar en este servidor y recordar la clave?",
          "Server SFTP sconosciuto\n\n{0}\nTipo di chiave: {1}\nImpronta (SHA256): {2}\n\nSi vuole considerare attendibile questo server e memorizzare la chiave?");
        // {0} and {1} are composite-format placeholders, and every translation keeps both indices.
        // Passed to string.Format with fewer arguments than the highest index plus one, such a
        // text throws a FormatException. The key and all four translations end with a space, so
        // whatever is appended after it stays separated.
        A("WARNUNG: Der Hostkey von {0} hat sich geändert!\n\nNeuer Fingerprint (SHA256): {1}\n\nDie Verbindung wurde abgelehnt (möglicher Man-in-the-Middle-Angriff). ",
          "WARNING: The host key of {0} has changed!\n\nNew fingerprint (SHA256): {1}\n\nThe connection was refused (possible man-in-the-middle attack). ",
          "AVERTISSEMENT : la clé d’hôte de {0} a changé !\n\nNouvelle empreinte (SHA256) : {1}\n\nLa connexion a été refusée (attaque de l’homme du milieu possible). ",
          "ADVERTENCIA: ¡La clave de host de {0} ha cambiado!\n\nNueva huella (SHA256): {1}\n\nSe rechazó la conexión (posible ataque de intermediario). ",
          "ATTENZIONE: la chiave host di {0} è cambiata!\n\nNuova impronta (SHA256): {1}\n\nLa connessione è stata rifiutata (possibile attacco man-in-the-middle). ");
        // The doubled backslashes are C# escapes, so the stored texts contain single backslashes.
        // The path and the setting name in parentheses stay identical in all four languages
        // because they name a file and a key, not words.
        A("Ist der Serverwechsel beabsichtigt, den Eintrag unter %AppData%\\ElroTro\\settings.json (PinnedHostKeys) löschen.",
          "If the server change is intended, delete the entry in %AppData%\\ElroTro\\settings.json (PinnedHostKeys).",
          "Si le changement de serveur est voulu, supprimez l’entrée dans %AppData%\\ElroTro\\settings.json (PinnedHostKeys).",
          "Si el cambio de servidor es intencionado, elimine la entrada en %AppData%\\ElroTro\\settings.json (PinnedHostKeys).",
          "Se il cambio di server è voluto, elimina la voce in %AppData%\\ElroTro\\settings.json (PinnedHostKeys).");
        A("Bitte mindestens ein Format auswählen.", "Please select at least one format.", "Veuillez sélectionner au moins un format.", "Seleccione al menos un formato.", "Seleziona almeno un formato.");
        // Plurals are handled with a parenthesised suffix, not with separate singular and plural
        // keys. With {0} = 1 the English text reads "1 format(s) registered.", and Italian uses
        // "formato/i".
        A("{0} Format(e) registriert. Windows-Einstellungen werden geöffnet – dort „ElroTro“ als Standard für die gewünschten Typen wählen.",
          "{0} format(s) registered. Windows Settings will open – choose “ElroTro” there as the default for the desired types.",
          "{0} format(s) enregistré(s). Les paramètres Windows vont s’ouvrir – choisissez-y « ElroTro » par défaut pour les types souhaités.",
          "{0} formato(s) registrado(s). Se abrirá la Configuración de Windows: elija allí «ElroTro» como predeterminado para los tipos deseados.",
          "{0} formato/i registrato/i. Si aprono le Impostazioni di Windows: scegli lì «ElroTro» come predefinita per i tipi desiderati.");
        A("Registrierung entfernt. Wurde ElroTro als Standard genutzt, fällt Windows auf das vorherige Programm zurück.",
          "Registration removed. If ElroTro was the default, Windows falls back to the previous program.",
          "Enregistrement supprimé. Si ElroTro était le programme par défaut, Windows revient au programme précédent.",
          "Registro eliminado. Si ElroTro era el predeterminado, Windows vuelve al programa anterior.",
          "Registrazione rimossa. Se ElroTro era l’app predefinita, Windows torna al programma precedente.");
        // The Yes and No labels in the text are localized ("Oui/Non", "Sí/No", "Sì/No"). Each
        // language's text names its own button captions.
        A("Der Miniatur-Provider ist bereits installiert.\n\nJa = neu registrieren / aktualisieren\nNein = entfernen",
          "The thumbnail provider is already installed.\n\nYes = re-register / update\nNo = remove",
          "Le fournisseur de miniatures est déjà installé.\n\nOui = réenregistrer / mettre à jour\nNon = supprimer",
          "El proveedor de miniaturas ya está instalado.\n\nSí = volver a registrar / actualizar\nNo = quitar",
          "Il provider delle miniature è già installato.\n\nSì = registra di nuovo / aggiorna\nNo = rimuovi");
        // The "\n\n" escapes are part of the key. A lookup must use the same two line feeds; a
        // text with carriage returns, or a single break, would not match.
        A("Installiert den ElroTro-Miniatur-Provider (COM-Komponente), damit der Explorer Vorschaubilder für PSD, RAW, Affinity und EPS zeigt.\n\nDafür wird einmalig eine Administrator-Bestätigung (UAC) benötigt. Fortfahren?",
          "Installs the ElroTro thumbnail provider (COM component) so Explorer shows previews for PSD, RAW, Affinity and EPS.\n\nThis requires a one-time administrator confirmation (UAC). Continue?",
          "Installe le fournisseur de miniatures ElroTro (composant COM) afin que l’Explorateur affiche des aperçus pour PSD, RAW, Affinity et EPS.\n\nUne confirmation administrateur (UAC) est requise une seule fois. Continuer ?",
          "Instala el proveedor de miniaturas de ElroTro (componente COM) para que el Explorador muestre vistas previas de PSD, RAW, Affinity y EPS.\n\nSe necesita una única confirmación de administrador (UAC). ¿Continuar?",
          "Installa il provider di miniature di ElroTro (componente COM) in modo che Esplora file mostri le anteprime di PSD, RAW, Affinity ed EPS.\n\nÈ necessaria una sola conferma da amministratore (UAC). Continuare?");
        A("Explorer-Miniaturen", "Explorer thumbnails", "Miniatures de l’Explorateur", "Miniaturas del Explorador", "Miniature di Esplora file");
        A("Miniatur-Provider installiert. Ggf. Explorer neu starten bzw. den Miniatur-Cache leeren, damit alte Symbole ersetzt werden.",
          "Thumbnail provider installed. If necessary, restart Explorer or clear the thumbnail cache so old icons are replaced.",
          "Fournisseur de miniatures installé. Au besoin, redémarrez l’Explorateur ou videz le cache des miniatures pour remplacer les anciennes icônes.",
          "Proveedor de miniaturas instalado. Si es necesario, reinicie el Explorador o vacíe la caché de miniaturas para reemplazar los iconos antiguos.",
          "Provider di miniature installato. Se necessario, riavvia Esplora file o svuota la cache delle miniature per sostituire le vecchie icone.");
        A("Miniatur-Provider entfernt.", "Thumbnail provider removed.", "Fournisseur de miniatures supprimé.", "Proveedor de miniaturas quitado.", "Provider di miniature rimosso.");
        // The template puts a dot directly before {0}. An argument of "jpg" gives ".jpg", while an
        // argument that already starts with a dot would produce two dots.
        A("„Öffnen mit“-Dialog für .{0}: ElroTro wählen und „Immer diese App verwenden“ bestätigen.",
          "“Open with” dialog for .{0}: choose ElroTro and confirm “Always use this app”.",
          "Boîte de dialogue « Ouvrir avec » pour .{0} : choisissez ElroTro et confirmez « Toujours utiliser cette application ».",
          "Cuadro «Abrir con» para .{0}: elija ElroTro y confirme «Usar siempre esta aplicación».",
          "Finestra «Apri con» per .{0}: scegli ElroTro e conferma «Usa sempre questa app».");
        // This fragment ends with a colon and a space so that text can follow directly. French
        // puts a space before the colon ("Erreur : "), which is part of its value.
        A("Fehler: ", "Error: ", "Erreur : ", "Error: ", "Errore: ");
        // The leading space and en dash belong to the key. It is a suffix fragment, distinct from
        // the bare word "Wiedergabe" in the metadata section.
        A(" – Wiedergabe", " – Playback", " – Lecture", " – Reproducción", " – Riproduzione");
        A("Wiedergabe nicht möglich: ", "Playback not possible: ", "Lecture impossible : ", "No se puede reproducir: ", "Riproduzione non possibile: ");
        // The list of format names stays the same in every language; only the sentence around it
        // is translated.
        A("Für dieses Format wird das Entfernen von Metadaten nicht unterstützt (unterstützt: JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).",
          "Removing metadata is not supported for this format (supported: JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).",
          "La suppression des métadonnées n’est pas prise en charge pour ce format (pris en charge : JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).",
          "No se admite quitar metadatos en este formato (admitidos: JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).",
          "La rimozione dei metadati non è supportata per questo formato (supportati: JPEG, PNG, TIFF, WebP, AVIF, HEIC, JXL, BMP, GIF).");
        A("Es wurden keine Metadaten gefunden (oder sie konnten nicht gelesen werden).",
          "No metadata found (or it could not be read).",
          "Aucune métadonnée trouvée (ou elles n’ont pas pu être lues).",
          "No se encontraron metadatos (o no se pudieron leer).",
          "Nessun metadato trovato (o impossibile leggerli).");
        // Both indices keep the same order in every translation. With {0} = 14 and {1} = 3,
        // English gives "14 entries found, 3 of them potentially personal (●)". The bullet symbol
        // is kept unchanged.
        A("{0} Einträge gefunden, davon {1} potenziell persönlich (●)",
          "{0} entries found, {1} of them potentially personal (●)",
          "{0} entrées trouvées, dont {1} potentiellement personnelles (●)",
          "{0} entradas encontradas, {1} potencialmente personales (●)",
          "{0} voci trovate, di cui {1} potenzialmente personali (●)");
        // A suffix fragment that starts with a space and dash. Spanish adds the opening "¡" inside
        // the fragment, so the exclamation is fully contained in this entry.
        A(" – enthält GPS-Standort!", " – contains GPS location!", " – contient la position GPS !", " – ¡contiene ubicación GPS!", " – contiene la posizione GPS!");
        A("Das Original wird dauerhaft verändert. Fortfahren?",
          "The original will be permanently modified. Continue?",
          "L’original sera modifié définitivement. Continuer ?",
          "El original se modificará de forma permanente. ¿Continuar?",
          "L’originale verrà modificato in modo permanente. Continuare?");
        // The same key with identical texts is listed again in the feature list near the end. The
        // later call determines the stored array.
        A("Metadaten entfernen", "Remove metadata", "Supprimer les métadonnées", "Quitar metadatos", "Rimuovi metadati");
        A("Bearbeite …", "Processing …", "Traitement …", "Procesando …", "Elaborazione …");
        // Ends with a colon and a space so that a value can follow. French again has a space
        // before the colon.
        A("Gespeichert: ", "Saved: ", "Enregistré : ", "Guardado: ", "Salvato: ");
        A("Kein Editor gefunden – Schaltfläche bleibt ausgeblendet.", "No editor found – the button stays hidden.", "Aucun éditeur trouvé – le bouton reste masqué.", "No se encontró ningún editor: el botón permanece oculto.", "Nessun editor trovato – il pulsante resta nascosto.");
        // The key and all translations end with a space. The next entry, "Dafür sind
        // Administratorrechte …", starts a new sentence without one, so joining the two keeps
        // exactly one space.
        A("Fehlende OCR-Sprachpakete (Deutsch, Englisch, Französisch, Spanisch, Italienisch) werden über Windows installiert. ",
          "Missing OCR language packs (German, English, French, Spanish, Italian) will be installed via Windows. ",
          "Les modules de langue OCR manquants (allemand, anglais, français, espagnol, italien) seront installés via Windows. ",
          "Los paquetes de idioma OCR que faltan (alemán, inglés, francés, español, italiano) se instalarán a través de Windows. ",
          "I pacchetti lingua OCR mancanti (tedesco, inglese, francese, spagnolo, italiano) verranno installati tramite Windows. ");
        A("Dafür sind Administratorrechte und eine Internetverbindung (Windows Update) nötig.\n\nJetzt installieren?",
          "This requires administrator rights and an internet connection (Windows Update).\n\nInstall now?",
          "Des droits d’administrateur et une connexion Internet (Windows Update) sont nécessaires.\n\nInstaller maintenant ?",
          "Se necesitan derechos de administrador y conexión a Internet (Windows Update).\n\n¿Instalar ahora?",
          "Sono necessari i diritti di amministratore e una connessione Internet (Windows Update).\n\nInstallare ora?");
        A("OCR-Sprachpakete", "OCR language packs", "Modules de langue OCR", "Paquetes de idioma OCR", "Pacchetti lingua OCR");
        // Two sentences in one key. A lookup must present both exactly as written, including the
        // space between them.
        A("Fertig. Falls Sprachen noch fehlen, ElroTro neu starten.",
          "Done. If languages are still missing, restart ElroTro.",
          "Terminé. Si des langues manquent encore, redémarrez ElroTro.",
          "Listo. Si aún faltan idiomas, reinicie ElroTro.",
          "Fatto. Se mancano ancora lingue, riavvia ElroTro.");
        // A prefix fragment that ends in ": ". The next entry begins in lower case in every
        // language, which fits text that follows such a prefix.
        A("Installierte Sprachpakete: ", "Installed language packs: ", "Modules de langue installés : ", "Paquetes de idioma instalados: ", "Pacchetti lingua installati: ");
        A("keine der Sprachen DE/EN/FR/ES/IT", "none of the languages DE/EN/FR/ES/IT", "aucune des langues DE/EN/FR/ES/IT", "ninguno de los idiomas DE/EN/FR/ES/IT", "nessuna delle lingue DE/EN/FR/ES/IT");
        // Uses the "description|pattern" layout of file-dialog filters. Only the part before the
        // bar is translated, and the "*.exe" pattern is identical in all five strings.
        A("Programme (*.exe)|*.exe", "Programs (*.exe)|*.exe", "Programmes (*.exe)|*.exe", "Programas (*.exe)|*.exe", "Programmi (*.exe)|*.exe");
        A("Bildbearbeitungsprogramm wählen", "Choose image editor", "Choisir le logiciel de retouche d’image", "Elegir programa de edición de imágenes", "Scegli il programma di editing immagini");
        A("Affinity wurde nicht gefunden.", "Affinity was not found.", "Affinity est introuvable.", "No se encontró Affinity.", "Affinity non è stato trovato.");
        A("Zielordner wählen", "Choose target folder", "Choisir le dossier cible", "Elegir carpeta de destino", "Scegli la cartella di destinazione");
        A("SSH-Schlüsseldatei wählen", "Choose SSH key file", "Choisir le fichier de clé SSH", "Elegir archivo de clave SSH", "Scegli il file chiave SSH");
        // Same description|pattern layout. The wildcard pattern after the bar stays "*.*" in every
        // language.
        A("Alle Dateien|*.*", "All files|*.*", "Tous les fichiers|*.*", "Todos los archivos|*.*", "Tutti i file|*.*");
        A("Teste …", "Testing …", "Test en cours …", "Probando …", "Verifica in corso …");
        A("Bitte Ziel (Ordner/URL/Server) angeben.", "Please enter a destination (folder/URL/server).", "Veuillez indiquer une destination (dossier/URL/serveur).", "Indique un destino (carpeta/URL/servidor).", "Indica una destinazione (cartella/URL/server).");
        // The literal doubles each backslash. The stored text has one backslash per separator, and
        // the four in front of the server name become the two of a UNC prefix. Folder words in the
        // example paths are localized, but the drive and path layout is not.
        A("Ordner (z. B. D:\\Sync\\Fotos oder \\\\server\\freigabe\\fotos)",
          "Folder (e.g. D:\\Sync\\Photos or \\\\server\\share\\photos)",
          "Dossier (p. ex. D:\\Sync\\Photos ou \\\\serveur\\partage\\photos)",
          "Carpeta (p. ej. D:\\Sync\\Fotos o \\\\servidor\\recurso\\fotos)",
          "Cartella (ad es. D:\\Sync\\Foto o \\\\server\\condivisione\\foto)");
        // The sample web address differs per language only in its example host ending and in the
        // last path segment ("benutzer", "user", "utilisateur", "usuario", "utente"). It is
        // display text, not a working address.
        A("WebDAV-URL (z. B. https://cloud.example.de/remote.php/dav/files/benutzer)",
          "WebDAV URL (e.g. https://cloud.example.com/remote.php/dav/files/user)",
          "URL WebDAV (p. ex. https://cloud.example.fr/remote.php/dav/files/utilisateur)",
          "URL de WebDAV (p. ej. https://cloud.example.es/remote.php/dav/files/usuario)",
          "URL WebDAV (ad es. https://cloud.example.it/remote.php/dav/files/utente)");
        A("Server (Hostname oder IP)", "Server (hostname or IP)", "Serveur (nom d’hôte ou IP)", "Servidor (nombre de host o IP)", "Server (hostname o IP)");
        // The two leading spaces and the star are part of the key and of each translation. A
        // trimmed lookup string would not match.
        A("  ★ Standard", "  ★ Default", "  ★ Par défaut", "  ★ Predeterminado", "  ★ Predefinito");
        A("Ordner: ", "Folder: ", "Dossier : ", "Carpeta: ", "Cartella: ");
        // Each translation wraps {0} in its own quote style. German uses „ “, English “ ”, French
        // « » with inner spaces, Spanish and Italian « ». Spanish also opens with "¿".
        A("Ziel „{0}“ löschen?", "Delete destination “{0}”?", "Supprimer la destination « {0} » ?", "¿Eliminar el destino «{0}»?", "Eliminare la destinazione «{0}»?");
        A("Bitte zuerst ein Ziel anlegen oder auswählen.", "Please create or select a destination first.", "Veuillez d’abord créer ou sélectionner une destination.", "Cree o seleccione primero un destino.", "Crea o seleziona prima una destinazione.");
        // The same key with identical texts is listed again in the context-menu section, and that
        // later call sets the stored array. The ending with the ellipsis differs from the key
        // "Übertragen nach „{0}“ ✔", which is separate.
        A("Übertrage nach „{0}“ …", "Transferring to “{0}” …", "Transfert vers « {0} » …", "Transfiriendo a «{0}» …", "Trasferimento a «{0}» …");
        // The check mark character is kept in every language after the localized word.
        A("Fertig ✔", "Done ✔", "Terminé ✔", "Listo ✔", "Fatto ✔");
        A("Abgebrochen.", "Cancelled.", "Annulé.", "Cancelado.", "Annullato.");
        A("Eingebettetes Vorschaubild des Affinity-Dokuments (nicht das volle Dokument).",
          "Embedded preview image of the Affinity document (not the full document).",
          "Aperçu intégré du document Affinity (pas le document complet).",
          "Vista previa incrustada del documento de Affinity (no el documento completo).",
          "Anteprima incorporata del documento Affinity (non il documento completo).");
        A("RAW: eingebettete Vorschau (JPEG) wird angezeigt – kein Windows-RAW-Codec gefunden.",
          "RAW: showing the embedded preview (JPEG) – no Windows RAW codec found.",
          "RAW : l’aperçu intégré (JPEG) est affiché – aucun codec RAW Windows trouvé.",
          "RAW: se muestra la vista previa incrustada (JPEG); no se encontró códec RAW de Windows.",
          "RAW: viene mostrata l’anteprima incorporata (JPEG) – nessun codec RAW di Windows trovato.");
        A("EPS: eingebettetes Vorschaubild (Ghostscript nicht gefunden – für die volle Auflösung Ghostscript installieren).",
          "EPS: embedded preview image (Ghostscript not found – install Ghostscript for full resolution).",
          "EPS : aperçu intégré (Ghostscript introuvable – installez Ghostscript pour la pleine résolution).",
          "EPS: vista previa incrustada (no se encontró Ghostscript; instale Ghostscript para la resolución completa).",
          "EPS: anteprima incorporata (Ghostscript non trovato – installa Ghostscript per la risoluzione completa).");
        // The en dashes on both sides, with their spaces, belong to the key, so the lookup must
        // include them.
        A("– nicht zugeordnet –", "– not associated –", "– non associé –", "– sin asociar –", "– non associato –");
        A("Vorschau über Windows-Codec (Store-Erweiterung)", "Preview via Windows codec (Store extension)", "Aperçu via le codec Windows (extension du Store)", "Vista previa mediante códec de Windows (extensión de la Tienda)", "Anteprima tramite codec Windows (estensione dello Store)");
        A("Vorschau über „RAW-Bilderweiterung“", "Preview via “Raw Image Extension”", "Aperçu via « Extension d’image brute »", "Vista previa mediante «Extensión de imagen sin procesar»", "Anteprima tramite «Estensione immagine RAW»");
        A("Windows-Vorschau integriert", "Windows preview built in", "Aperçu Windows intégré", "Vista previa de Windows integrada", "Anteprima di Windows integrata");
        A("Videovorschau (Windows-Codec)", "Video preview (Windows codec)", "Aperçu vidéo (codec Windows)", "Vista previa de vídeo (códec de Windows)", "Anteprima video (codec Windows)");
        A("Keine Windows-Vorschau ohne Zusatz-Handler (Symbol)", "No Windows preview without extra handler (icon)", "Pas d’aperçu Windows sans gestionnaire supplémentaire (icône)", "Sin vista previa de Windows sin controlador adicional (icono)", "Nessuna anteprima di Windows senza gestore aggiuntivo (icona)");
        // The DLL and project names stay verbatim in every translation; only the surrounding
        // sentence is localized.
        A("ElroTro.Thumbs.comhost.dll wurde neben der Anwendung nicht gefunden (Projekt ElroTro.Thumbs mitbauen).",
          "ElroTro.Thumbs.comhost.dll was not found next to the application (build the ElroTro.Thumbs project too).",
          "ElroTro.Thumbs.comhost.dll est introuvable à côté de l’application (compilez aussi le projet ElroTro.Thumbs).",
          "No se encontró ElroTro.Thumbs.comhost.dll junto a la aplicación (compile también el proyecto ElroTro.Thumbs).",
          "ElroTro.Thumbs.comhost.dll non trovato accanto all’applicazione (compila anche il progetto ElroTro.Thumbs).");
        // The package manager's name stays lower case and untranslated in every language.
        A("winget konnte nicht gestartet werden.", "winget could not be started.", "winget n’a pas pu être démarré.", "No se pudo iniciar winget.", "Impossibile avviare winget.");
        A("winget nicht verfügbar: ", "winget not available: ", "winget non disponible : ", "winget no disponible: ", "winget non disponibile: ");
        A("Kein eingebettetes Vorschaubild im Affinity-Dokument gefunden.", "No embedded preview image found in the Affinity document.", "Aucun aperçu intégré trouvé dans le document Affinity.", "No se encontró ninguna vista previa incrustada en el documento de Affinity.", "Nessuna anteprima incorporata trovata nel documento Affinity.");
        A("Das Bild konnte nicht dekodiert werden.", "The image could not be decoded.", "L’image n’a pas pu être décodée.", "No se pudo decodificar la imagen.", "Impossibile decodificare l’immagine.");
        A("Keine Bilddaten.", "No image data.", "Aucune donnée d’image.", "Sin datos de imagen.", "Nessun dato immagine.");
        // The quoted button name matches, per language, the translation of "Im Browser öffnen",
        // e.g. «Abrir en el navegador». Both rows must change together.
        A("Animiertes AVIF: Der verfügbare Decoder liefert nur das erste Bild. Mit „Im Browser öffnen“ läuft die Animation.",
          "Animated AVIF: the available decoder only delivers the first frame. “Open in browser” plays the animation.",
          "AVIF animé : le décodeur disponible ne fournit que la première image. « Ouvrir dans le navigateur » lit l’animation.",
          "AVIF animado: el decodificador disponible solo entrega el primer fotograma. Con «Abrir en el navegador» se reproduce la animación.",
          "AVIF animato: il decoder disponibile fornisce solo il primo fotogramma. Con «Apri nel browser» l’animazione viene riprodotta.");
        // A fragment that starts with a space and an opening parenthesis. The arrow and the quoted
        // menu-item name are localized per language.
        A(" (EPS benötigt Ghostscript – Menü → „Ghostscript installieren“)",
          " (EPS requires Ghostscript – Menu → “Install Ghostscript”)",
          " (EPS nécessite Ghostscript – Menu → « Installer Ghostscript »)",
          " (EPS requiere Ghostscript: Menú → «Instalar Ghostscript»)",
          " (EPS richiede Ghostscript – Menu → «Installa Ghostscript»)");
        // Ends with "in " plus a space in German. Each translation likewise ends with a space
        // after its preposition ("at ", "en ", "a "), so text can be appended after the lookup.
        A("SVG (Vektor) – dargestellt in ", "SVG (vector) – rendered at ", "SVG (vectoriel) – rendu en ", "SVG (vectorial): representado en ", "SVG (vettoriale) – visualizzato a ");
        A("RAW mit LibRaw entwickelt (Standard-Weißabgleich, sRGB).", "RAW developed with LibRaw (default white balance, sRGB).", "RAW développé avec LibRaw (balance des blancs standard, sRVB).", "RAW revelado con LibRaw (balance de blancos estándar, sRGB).", "RAW sviluppato con LibRaw (bilanciamento del bianco standard, sRGB).");
        A("E-Mail wird vorbereitet …", "Preparing email …", "Préparation de l’e-mail …", "Preparando el correo …", "Preparazione dell’e-mail …");
        A("E-Mail abgebrochen", "Email cancelled", "E-mail annulé", "Correo cancelado", "E-mail annullata");
        // "Strg+V" becomes "Ctrl+V" in all four languages, while the rest of the sentence is
        // translated.
        A("Kein MAPI-Mailprogramm gefunden – Datei liegt in der Zwischenablage (in die neue Mail einfügen: Strg+V)",
          "No MAPI mail program found – the file is on the clipboard (paste into the new email: Ctrl+V)",
          "Aucun programme de messagerie MAPI trouvé – le fichier est dans le presse-papiers (à coller dans le nouvel e-mail : Ctrl+V)",
          "No se encontró ningún programa de correo MAPI: el archivo está en el portapapeles (péguelo en el nuevo correo: Ctrl+V)",
          "Nessun programma di posta MAPI trovato – il file è negli appunti (incollalo nella nuova e-mail: Ctrl+V)");
        A("E-Mail-Versand nicht möglich: ", "Cannot send email: ", "Envoi de l’e-mail impossible : ", "No se puede enviar el correo: ", "Invio dell’e-mail non possibile: ");
        // Contains a single "\n" between the two sentences. The settings path after it is
        // localized per language, using each one's own names for the settings pages.
        A("Es ist keine OCR-Sprache installiert.\nEinstellungen → „OCR-Sprachpakete installieren“ (oder Windows: Zeit und Sprache → Sprache → Optionale Funktionen → Texterkennung).",
          "No OCR language is installed.\nSettings → “Install OCR language packs” (or Windows: Time & language → Language → Optional features → Text recognition).",
          "Aucune langue OCR n’est installée.\nParamètres → « Installer les modules de langue OCR » (ou Windows : Heure et langue → Langue → Fonctionnalités facultatives → Reconnaissance de texte).",
          "No hay ningún idioma OCR instalado.\nConfiguración → «Instalar paquetes de idioma OCR» (o Windows: Hora e idioma → Idioma → Características opcionales → Reconocimiento de texto).",
          "Nessuna lingua OCR installata.\nImpostazioni → «Installa pacchetti lingua OCR» (oppure Windows: Ora e lingua → Lingua → Funzionalità facoltative → Riconoscimento del testo).");
        A("Automatisch (Windows-Sprachen)", "Automatic (Windows languages)", "Automatique (langues Windows)", "Automático (idiomas de Windows)", "Automatico (lingue di Windows)");
        // The language codes in parentheses stay the same in all translations, while "automatisch"
        // is localized.
        A("Mehrsprachig (DE/EN/FR/ES/IT automatisch)", "Multilingual (DE/EN/FR/ES/IT automatic)", "Multilingue (DE/EN/FR/ES/IT automatique)", "Multilingüe (DE/EN/FR/ES/IT automático)", "Multilingua (DE/EN/FR/ES/IT automatico)");
        A("Keine Drehung vorhanden.", "No rotation to save.", "Aucune rotation à enregistrer.", "No hay giro que guardar.", "Nessuna rotazione da salvare.");
        A("Drehung verlustfrei gespeichert (EXIF)", "Rotation saved losslessly (EXIF)", "Rotation enregistrée sans perte (EXIF)", "Giro guardado sin pérdida (EXIF)", "Rotazione salvata senza perdita (EXIF)");
        // The key and all translations end with "\n\n". The following question is its own key and
        // has no leading break.
        A("Diese JPEG-Datei enthält kein EXIF-Orientierungsfeld, das verlustfrei geändert werden kann.\n\n",
          "This JPEG file has no EXIF orientation field that can be changed losslessly.\n\n",
          "Ce fichier JPEG ne contient aucun champ d’orientation EXIF modifiable sans perte.\n\n",
          "Este archivo JPEG no contiene ningún campo de orientación EXIF que pueda modificarse sin pérdida.\n\n",
          "Questo file JPEG non contiene un campo di orientamento EXIF modificabile senza perdita.\n\n");
        A("Neu komprimieren und drehen? (leichter Qualitätsverlust)", "Recompress and rotate? (slight quality loss)", "Recompresser et pivoter ? (légère perte de qualité)", "¿Recomprimir y girar? (ligera pérdida de calidad)", "Ricomprimere e ruotare? (lieve perdita di qualità)");
        A("Drehung speichern", "Save rotation", "Enregistrer la rotation", "Guardar giro", "Salva rotazione");
        A("Nicht gespeichert", "Not saved", "Non enregistré", "No guardado", "Non salvato");
        A("Gedreht und gespeichert", "Rotated and saved", "Pivoté et enregistré", "Girado y guardado", "Ruotato e salvato");
        A("Animierte PNGs können nicht gedreht gespeichert werden.", "Animated PNGs cannot be saved rotated.", "Les PNG animés ne peuvent pas être enregistrés pivotés.", "Los PNG animados no se pueden guardar girados.", "I PNG animati non possono essere salvati ruotati.");
        A("Animierte WebP-Dateien können nicht gedreht gespeichert werden.", "Animated WebP files cannot be saved rotated.", "Les fichiers WebP animés ne peuvent pas être enregistrés pivotés.", "Los archivos WebP animados no se pueden guardar girados.", "I file WebP animati non possono essere salvati ruotati.");
        // {0} sits in the middle of the sentence in every language. With {0} = "PNG", English
        // reads "The PNG format must be re-encoded to rotate …".
        A("Das Format {0} muss zum Drehen neu kodiert werden (ggf. leichter Qualitätsverlust). Fortfahren?",
          "The {0} format must be re-encoded to rotate (possibly slight quality loss). Continue?",
          "Le format {0} doit être réencodé pour être pivoté (légère perte de qualité possible). Continuer ?",
          "El formato {0} debe recodificarse para girarlo (posible ligera pérdida de calidad). ¿Continuar?",
          "Il formato {0} deve essere ricodificato per la rotazione (possibile lieve perdita di qualità). Continuare?");
        // This key and the other rotation messages around it are separate keys with no shared
        // parts, so each one is translated in full.
        A("Für dieses Format wird die Drehung nur in der Ansicht angewendet.", "For this format the rotation is applied in the view only.", "Pour ce format, la rotation n’est appliquée que dans l’affichage.", "En este formato el giro solo se aplica en la vista.", "Per questo formato la rotazione viene applicata solo nella visualizzazione.");
        A("Speichern fehlgeschlagen: ", "Saving failed: ", "Échec de l’enregistrement : ", "Error al guardar: ", "Salvataggio non riuscito: ");
        A("Windows Image Acquisition (WIA) ist nicht verfügbar.", "Windows Image Acquisition (WIA) is not available.", "Windows Image Acquisition (WIA) n’est pas disponible.", "Windows Image Acquisition (WIA) no está disponible.", "Windows Image Acquisition (WIA) non è disponibile.");
        A("Es wurde kein Scanner gefunden.", "No scanner was found.", "Aucun scanner n’a été trouvé.", "No se encontró ningún escáner.", "Nessuno scanner trovato.");
        A("Quelldatei nicht gefunden.", "Source file not found.", "Fichier source introuvable.", "Archivo de origen no encontrado.", "File di origine non trovato.");
        // The "OK – " prefix is kept in English, French and Italian. Spanish writes "OK:" instead,
        // so the connection-test texts differ in punctuation by language.
        A("OK – Ordner erreichbar.", "OK – folder reachable.", "OK – dossier accessible.", "OK: carpeta accesible.", "OK – cartella raggiungibile.");
        A("Ordner nicht gefunden oder nicht erreichbar.", "Folder not found or not reachable.", "Dossier introuvable ou inaccessible.", "Carpeta no encontrada o inaccesible.", "Cartella non trovata o non raggiungibile.");
        A("OK – WebDAV erreichbar.", "OK – WebDAV reachable.", "OK – WebDAV accessible.", "OK: WebDAV accesible.", "OK – WebDAV raggiungibile.");
        A("OK – FTPS-Verbindung hergestellt.", "OK – FTPS connection established.", "OK – connexion FTPS établie.", "OK: conexión FTPS establecida.", "OK – connessione FTPS stabilita.");
        A("OK – SFTP-Verbindung hergestellt.", "OK – SFTP connection established.", "OK – connexion SFTP établie.", "OK: conexión SFTP establecida.", "OK – connessione SFTP stabilita.");
        A("Kein Zielordner angegeben.", "No target folder specified.", "Aucun dossier cible indiqué.", "No se indicó carpeta de destino.", "Nessuna cartella di destinazione indicata.");
        A("Keine WebDAV-URL angegeben.", "No WebDAV URL specified.", "Aucune URL WebDAV indiquée.", "No se indicó URL de WebDAV.", "Nessun URL WebDAV indicato.");
        A("FTPS-Upload fehlgeschlagen.", "FTPS upload failed.", "Échec du téléversement FTPS.", "Error en la subida FTPS.", "Caricamento FTPS non riuscito.");
        // The quoted button name is "Text erkennen" without "(OCR)", so it is a shortened form of
        // the button entry. Each language uses its matching short form, e.g. « Reconnaître le
        // texte ».
        A("„Text erkennen“ startet die Windows-Texterkennung. Gefundene Telefonnummern, E-Mails und Adressen werden rot markiert.",
          "“Recognize text” starts Windows text recognition. Phone numbers, emails and addresses found are marked in red.",
          "« Reconnaître le texte » lance la reconnaissance de texte de Windows. Les numéros de téléphone, e-mails et adresses trouvés sont marqués en rouge.",
          "«Reconocer texto» inicia el reconocimiento de texto de Windows. Los teléfonos, correos y direcciones encontrados se marcan en rojo.",
          "«Riconosci testo» avvia il riconoscimento del testo di Windows. Numeri di telefono, e-mail e indirizzi trovati vengono evidenziati in rosso.");
        A("Neues Bild – „Text erkennen“ erneut ausführen.", "New image – run “Recognize text” again.", "Nouvelle image – relancez « Reconnaître le texte ».", "Imagen nueva: vuelva a ejecutar «Reconocer texto».", "Nuova immagine – esegui di nuovo «Riconosci testo».");
        A("Erkenne Text …", "Recognizing text …", "Reconnaissance du texte …", "Reconociendo texto …", "Riconoscimento del testo …");
        A("Kein Text erkannt.", "No text recognized.", "Aucun texte reconnu.", "No se reconoció texto.", "Nessun testo riconosciuto.");
        // Both placeholders keep their positions, and the closing period after the parenthesis is
        // part of every translation. With {0} = 12, English starts "12 lines recognized (".
        A("{0} Zeilen erkannt ({1}).", "{0} lines recognized ({1}).", "{0} lignes reconnues ({1}).", "{0} líneas reconocidas ({1}).", "{0} righe riconosciute ({1}).");
        A("OCR fehlgeschlagen: ", "OCR failed: ", "Échec de l’OCR : ", "Error de OCR: ", "OCR non riuscito: ");
        // A suffix fragment with a leading space and dash. The "click" wording in each language
        // needs it appended to another text to read as a sentence.
        A(" – Klick entfernt die Markierung", " – click removes the mark", " – un clic supprime le marquage", " – un clic quita la marca", " – un clic rimuove l’evidenziazione");
        A("Zeichnen beenden", "Stop drawing", "Arrêter le dessin", "Terminar dibujo", "Termina disegno");
        // The second listing of this key, with the same four texts as the earlier one. This call
        // is the one that stays in the dictionary.
        A("Rechteck zeichnen", "Draw rectangle", "Dessiner un rectangle", "Dibujar rectángulo", "Disegna rettangolo");
        A("Keine Markierungen vorhanden.", "No marks present.", "Aucun marquage.", "No hay marcas.", "Nessuna evidenziazione presente.");
        A("Geschwärzte Kopie speichern", "Save redacted copy", "Enregistrer la copie masquée", "Guardar copia tachada", "Salva copia oscurata");
        // Two description|pattern pairs in one filter string. Only "verlustfrei" is translated;
        // both patterns and the "JPEG" description stay the same.
        A("PNG (verlustfrei)|*.png|JPEG|*.jpg", "PNG (lossless)|*.png|JPEG|*.jpg", "PNG (sans perte)|*.png|JPEG|*.jpg", "PNG (sin pérdida)|*.png|JPEG|*.jpg", "PNG (senza perdita)|*.png|JPEG|*.jpg");
        A("Geschwärzte Kopie gespeichert", "Redacted copy saved", "Copie masquée enregistrée", "Copia tachada guardada", "Copia oscurata salvata");
        A("Speichern fehlgeschlagen", "Saving failed", "Échec de l’enregistrement", "Error al guardar", "Salvataggio non riuscito");
        A("Noch kein Text erkannt.", "No text recognized yet.", "Aucun texte reconnu pour l’instant.", "Aún no se ha reconocido texto.", "Nessun testo ancora riconosciuto.");
        // Confirmation texts like this one have no trailing punctuation in any language, unlike
        // the sentence entries above.
        A("Erkannter Text kopiert", "Recognized text copied", "Texte reconnu copié", "Texto reconocido copiado", "Testo riconosciuto copiato");

        // ---- Kontextmenü (Fenster) ----
        A("Öffnen …", "Open …", "Ouvrir …", "Abrir …", "Apri …");
        // The parenthesised part is translated together with the caption, so the whole string is a
        // single key.
        A("Dateipfad öffnen (im Explorer zeigen)", "Open file path (show in Explorer)", "Ouvrir le chemin du fichier (afficher dans l’Explorateur)", "Abrir ruta del archivo (mostrar en el Explorador)", "Apri percorso file (mostra in Esplora file)");
        A("Dateipfad kopieren", "Copy file path", "Copier le chemin du fichier", "Copiar ruta del archivo", "Copia percorso file");
        A("Drucken …", "Print …", "Imprimer …", "Imprimir …", "Stampa …");
        A("Mehrere Bilder drucken …", "Print multiple images …", "Imprimer plusieurs images …", "Imprimir varias imágenes …", "Stampa più immagini …");

        // ---- Mehrere Bilder drucken ----
        A("Mehrere Bilder drucken", "Print multiple images", "Imprimer plusieurs images", "Imprimir varias imágenes", "Stampa più immagini");
        A("Bilder im Ordner", "Images in folder", "Images du dossier", "Imágenes de la carpeta", "Immagini nella cartella");
        // The single word "Alle" gets feminine plural forms in Spanish and Italian ("Todas",
        // "Tutte"), unlike "Keine" in the file-association section.
        A("Alle", "All", "Tout", "Todas", "Tutte");
        A("Ab hier", "From here", "À partir d’ici", "Desde aquí", "Da qui");
        A("Bilder pro Seite", "Images per page", "Images par page", "Imágenes por página", "Immagini per pagina");
        // The "1" inside the parentheses is literal text, not a placeholder. The templated "{0}
        // pro Seite" further down is a separate key.
        A("Ganzseitig (1 pro Seite)", "Full page (1 per page)", "Pleine page (1 par page)", "Página completa (1 por página)", "Pagina intera (1 per pagina)");
        // The count 35 is part of this key. Looking up "{0} pro Seite" and formatting it with 35
        // would give the plain "35 per page" without the contact-sheet remark.
        A("35 pro Seite (Kontaktabzug)", "35 per page (contact sheet)", "35 par page (planche contact)", "35 por página (hoja de contactos)", "35 per pagina (provino)");
        // A template: with {0} = 4 it yields "4 per page", "4 par page", "4 por página" or "4 per
        // pagina".
        A("{0} pro Seite", "{0} per page", "{0} par page", "{0} por página", "{0} per pagina");
        // The same German key is listed again in the print-dialog section, with different wording
        // in all four languages. That later call replaces this array, so a lookup returns "Fit
        // picture to frame (picture is cropped)" in English, and editing this row alone changes
        // nothing.
        A("Bild an Rahmen anpassen (Bild wird zugeschnitten)", "Fill the frame (image is cropped)", "Remplir le cadre (image recadrée)", "Rellenar el marco (la imagen se recorta)", "Riempi il riquadro (immagine ritagliata)");
        A("Dateinamen unter den Bildern", "File names below the images", "Noms de fichiers sous les images", "Nombres de archivo bajo las imágenes", "Nomi file sotto le immagini");
        // "Strg/Umschalt" is localized as "Ctrl/Shift", "Ctrl/Maj", "Ctrl/Mayús" and
        // "Ctrl/Maiusc", which matches the single-key translations elsewhere in the table.
        A("Die Reihenfolge entspricht der Ordnerliste. Mit Strg/Umschalt wählst du mehrere Bilder aus.",
          "The order follows the folder list. Use Ctrl/Shift to select several images.",
          "L’ordre suit la liste du dossier. Utilisez Ctrl/Maj pour sélectionner plusieurs images.",
          "El orden sigue la lista de la carpeta. Usa Ctrl/Mayús para seleccionar varias imágenes.",
          "L’ordine segue l’elenco della cartella. Usa Ctrl/Maiusc per selezionare più immagini.");
        // With {0} = 3 and {1} = 12, English gives "3 of 12 selected". The Romance languages use
        // feminine plurals ("sélectionnées", "seleccionadas", "selezionate") to agree with
        // "images".
        A("{0} von {1} ausgewählt", "{0} of {1} selected", "{0} sur {1} sélectionnées", "{0} de {1} seleccionadas", "{0} di {1} selezionate");
        A("Kein Bild ausgewählt.", "No image selected.", "Aucune image sélectionnée.", "Ninguna imagen seleccionada.", "Nessuna immagine selezionata.");
        // Three placeholders separated by a middle dot. With 2, 5 and 35 the French text reads
        // "Page 2 sur 5 · 35 images".
        A("Seite {0} von {1} · {2} Bilder", "Page {0} of {1} · {2} images", "Page {0} sur {1} · {2} images", "Página {0} de {1} · {2} imágenes", "Pagina {0} di {1} · {2} immagini");
        // The ellipsis follows the second placeholder in every language. With 3 and 10, English
        // reads "Loading image 3 of 10 …".
        A("Lade Bild {0} von {1} …", "Loading image {0} of {1} …", "Chargement de l’image {0} sur {1} …", "Cargando imagen {0} de {1} …", "Caricamento immagine {0} di {1} …");
        // French maps both "{0} Bilder" and "{0} Einzelbilder" to "{0} images", so two keys share
        // one value.
        A("{0} Bilder", "{0} images", "{0} images", "{0} imágenes", "{0} immagini");
        // Without a trailing colon this is a separate key from "Drucken fehlgeschlagen: ", which
        // is used as a prefix fragment.
        A("Drucken fehlgeschlagen", "Printing failed", "Échec de l’impression", "Error al imprimir", "Stampa non riuscita");
        A("Scannen …", "Scan …", "Numériser …", "Escanear …", "Scansiona …");
        A("Text erkennen (OCR) & schwärzen …", "Recognize text (OCR) & redact …", "Reconnaître le texte (OCR) et masquer …", "Reconocer texto (OCR) y tachar …", "Riconosci testo (OCR) e oscura …");
        A("Per E-Mail senden …", "Send by email …", "Envoyer par e-mail …", "Enviar por correo …", "Invia via e-mail …");
        A("In Ordner / Cloud hochladen oder kopieren …", "Upload or copy to folder / cloud …", "Téléverser ou copier vers un dossier / le cloud …", "Subir o copiar a carpeta / nube …", "Carica o copia in cartella / cloud …");
        A("Schnell: nach „{0}“ kopieren", "Quick: copy to “{0}”", "Rapide : copier vers « {0} »", "Rápido: copiar a «{0}»", "Rapido: copia in «{0}»");
        A("Persönliche Informationen (Metadaten) entfernen …", "Remove personal information (metadata) …", "Supprimer les informations personnelles (métadonnées) …", "Quitar información personal (metadatos) …", "Rimuovi informazioni personali (metadati) …");
        A("Drehung in Datei speichern", "Save rotation to file", "Enregistrer la rotation dans le fichier", "Guardar giro en el archivo", "Salva rotazione nel file");
        A("Bild in Zwischenablage kopieren", "Copy image to clipboard", "Copier l’image dans le presse-papiers", "Copiar imagen al portapapeles", "Copia immagine negli appunti");
        A("Sortierung (Vor/Zurück)", "Sort order (previous/next)", "Tri (précédent/suivant)", "Orden (anterior/siguiente)", "Ordinamento (precedente/successivo)");
        // The parenthesised condition is translated with the caption. The shorter "Sortierung: wie
        // im Explorer-Fenster" is a separate key.
        A("Wie im Explorer-Fenster (falls geöffnet)", "As in the Explorer window (if open)", "Comme dans la fenêtre de l’Explorateur (si ouverte)", "Como en la ventana del Explorador (si está abierta)", "Come nella finestra di Esplora file (se aperta)");
        // The second listing of "Name", identical to the one in the destination dialog. This call
        // sets the stored array.
        A("Name", "Name", "Nom", "Nombre", "Nome");
        A("Änderungsdatum", "Date modified", "Date de modification", "Fecha de modificación", "Data modifica");
        A("Erstelldatum", "Date created", "Date de création", "Fecha de creación", "Data creazione");
        A("Größe", "Size", "Taille", "Tamaño", "Dimensione");
        A("Typ", "Type", "Type", "Tipo", "Tipo");
        // The capitalized standalone form, distinct from the lowercase fragment " (absteigend)"
        // with its leading space and parentheses.
        A("Absteigend", "Descending", "Décroissant", "Descendente", "Decrescente");
        A("Dateizuordnungen …", "File associations …", "Associations de fichiers …", "Asociaciones de archivos …", "Associazioni file …");
        A("Einstellungen …", "Settings …", "Paramètres …", "Configuración …", "Impostazioni …");
        A("Über ElroTro", "About ElroTro", "À propos de ElroTro", "Acerca de ElroTro", "Informazioni su ElroTro");
        A("Ghostscript installieren (für EPS in voller Auflösung) …", "Install Ghostscript (for EPS in full resolution) …", "Installer Ghostscript (pour EPS en pleine résolution) …", "Instalar Ghostscript (para EPS en resolución completa) …", "Installa Ghostscript (per EPS a piena risoluzione) …");
        A("Sortierung: wie im Explorer-Fenster", "Sort order: as in the Explorer window", "Tri : comme dans la fenêtre de l’Explorateur", "Orden: como en la ventana del Explorador", "Ordinamento: come nella finestra di Esplora file");
        A("Kein passendes Explorer-Fenster offen – Sortierung nach Name", "No matching Explorer window open – sorted by name", "Aucune fenêtre de l’Explorateur correspondante ouverte – tri par nom", "No hay ninguna ventana del Explorador coincidente abierta: orden por nombre", "Nessuna finestra di Esplora file corrispondente aperta – ordinamento per nome");
        // A template for the sort-order status. {0} is a separate value, so its text comes from
        // whatever is passed in, not from this entry.
        A("Sortierung: {0}", "Sort order: {0}", "Tri : {0}", "Orden: {0}", "Ordinamento: {0}");
        // A suffix fragment with a leading space. Its forms are lowercase in every language
        // because it follows other text.
        A(" (absteigend)", " (descending)", " (décroissant)", " (descendente)", " (decrescente)");
        A("Dateipfad kopiert", "File path copied", "Chemin du fichier copié", "Ruta del archivo copiada", "Percorso file copiato");
        A("Bild in die Zwischenablage kopiert", "Image copied to clipboard", "Image copiée dans le presse-papiers", "Imagen copiada al portapapeles", "Immagine copiata negli appunti");
        // Word order moves the placeholder: German puts {0} second, and every translation puts it
        // last. The index stays {0} in all of them.
        A("An {0} übergeben", "Handed over to {0}", "Transmis à {0}", "Entregado a {0}", "Passato a {0}");
        A("Editor konnte nicht gestartet werden: ", "Editor could not be started: ", "L’éditeur n’a pas pu être démarré : ", "No se pudo iniciar el editor: ", "Impossibile avviare l’editor: ");
        A("Drucken fehlgeschlagen: ", "Printing failed: ", "Échec de l’impression : ", "Error al imprimir: ", "Stampa non riuscita: ");
        A("Scan abgebrochen", "Scan cancelled", "Numérisation annulée", "Escaneo cancelado", "Scansione annullata");
        A("Scan gespeichert: ", "Scan saved: ", "Numérisation enregistrée : ", "Escaneo guardado: ", "Scansione salvata: ");
        // Ends with a colon and a single "\n" in every language, so appended text starts on the
        // next line.
        A("Scannen nicht möglich:\n", "Scanning not possible:\n", "Numérisation impossible :\n", "No se puede escanear:\n", "Scansione non possibile:\n");
        A("Übertrage nach „{0}“ …", "Transferring to “{0}” …", "Transfert vers « {0} » …", "Transfiriendo a «{0}» …", "Trasferimento a «{0}» …");
        A("Übertragen nach „{0}“ ✔", "Transferred to “{0}” ✔", "Transféré vers « {0} » ✔", "Transferido a «{0}» ✔", "Trasferito a «{0}» ✔");
        A("Übertragung fehlgeschlagen", "Transfer failed", "Échec du transfert", "Error en la transferencia", "Trasferimento non riuscito");
        // Starts with the program name and {0}, and ends with "\n\n". The format-list entry after
        // it ends with a single "\n", and the decoding line ends with a period.
        A("ElroTro {0}\nSchneller, moderner Fotoviewer im Stil von Picasa.\n\n",
          "ElroTro {0}\nFast, modern photo viewer in the style of Picasa.\n\n",
          "ElroTro {0}\nVisionneuse de photos rapide et moderne dans le style de Picasa.\n\n",
          "ElroTro {0}\nVisor de fotos rápido y moderno al estilo de Picasa.\n\n",
          "ElroTro {0}\nVisualizzatore di foto veloce e moderno nello stile di Picasa.\n\n");
        // The list of format names is identical in all translations. Only the label and "animiert"
        // are localized.
        A("Bildformate: JPG, PNG, GIF (animiert), WebP, AVIF, HEIC/HEIF, JXL, TIFF, BMP, SVG, EPS, PSD, Affinity, RAW …\n",
          "Image formats: JPG, PNG, GIF (animated), WebP, AVIF, HEIC/HEIF, JXL, TIFF, BMP, SVG, EPS, PSD, Affinity, RAW …\n",
          "Formats d’image : JPG, PNG, GIF (animé), WebP, AVIF, HEIC/HEIF, JXL, TIFF, BMP, SVG, EPS, PSD, Affinity, RAW …\n",
          "Formatos de imagen: JPG, PNG, GIF (animado), WebP, AVIF, HEIC/HEIF, JXL, TIFF, BMP, SVG, EPS, PSD, Affinity, RAW …\n",
          "Formati immagine: JPG, PNG, GIF (animato), WebP, AVIF, HEIC/HEIF, JXL, TIFF, BMP, SVG, EPS, PSD, Affinity, RAW …\n");
        A("Dekodierung: Windows WIC, Magick.NET, eigene Decoder (APNG, RAW-/Affinity-Vorschau).",
          "Decoding: Windows WIC, Magick.NET, custom decoders (APNG, RAW/Affinity preview).",
          "Décodage : Windows WIC, Magick.NET, décodeurs propres (APNG, aperçu RAW/Affinity).",
          "Decodificación: Windows WIC, Magick.NET, decodificadores propios (APNG, vista previa RAW/Affinity).",
          "Decodifica: Windows WIC, Magick.NET, decoder propri (APNG, anteprima RAW/Affinity).");
        // The "\n\n" separates the explanation from the question inside one key, so both must be
        // looked up together.
        A("Ghostscript (Artifex, AGPL) wird über den Windows-Paketmanager winget installiert; dafür erscheint eine Administrator-Abfrage.\n\nJetzt installieren?",
          "Ghostscript (Artifex, AGPL) is installed via the Windows package manager winget; an administrator prompt will appear.\n\nInstall now?",
          "Ghostscript (Artifex, AGPL) est installé via le gestionnaire de paquets Windows winget ; une invite administrateur apparaîtra.\n\nInstaller maintenant ?",
          "Ghostscript (Artifex, AGPL) se instala mediante el administrador de paquetes winget de Windows; aparecerá una solicitud de administrador.\n\n¿Instalar ahora?",
          "Ghostscript (Artifex, AGPL) viene installato tramite il gestore pacchetti winget di Windows; verrà richiesta la conferma da amministratore.\n\nInstallare ora?");
        A("Ghostscript installiert – EPS-Datei neu öffnen.", "Ghostscript installed – reopen the EPS file.", "Ghostscript installé – rouvrez le fichier EPS.", "Ghostscript instalado: vuelva a abrir el archivo EPS.", "Ghostscript installato – riapri il file EPS.");
        // Starts with "\n\n" as a suffix to another message. The question is localized and keeps
        // its leading breaks in every language.
        A("\n\nDownload-Seite im Browser öffnen?", "\n\nOpen the download page in the browser?", "\n\nOuvrir la page de téléchargement dans le navigateur ?", "\n\n¿Abrir la página de descarga en el navegador?", "\n\nAprire la pagina di download nel browser?");
        A("Keine unterstützten Bilder im Ordner.", "No supported images in the folder.", "Aucune image prise en charge dans le dossier.", "No hay imágenes compatibles en la carpeta.", "Nessuna immagine supportata nella cartella.");
        A("Datei nicht gefunden: ", "File not found: ", "Fichier introuvable : ", "Archivo no encontrado: ", "File non trovato: ");
        A("Öffnen fehlgeschlagen", "Opening failed", "Échec de l’ouverture", "Error al abrir", "Apertura non riuscita");
        // Templated form of the editor caption. With {0} = "Paint", English gives "Edit in Paint
        // (Ctrl+E)". "Strg" becomes "Ctrl" in all four languages.
        A("In {0} bearbeiten (Strg+E)", "Edit in {0} (Ctrl+E)", "Modifier dans {0} (Ctrl+E)", "Editar en {0} (Ctrl+E)", "Modifica in {0} (Ctrl+E)");
        A("Bild konnte nicht geladen werden", "The image could not be loaded", "L’image n’a pas pu être chargée", "No se pudo cargar la imagen", "Impossibile caricare l’immagine");
        A("WebM konnte nicht abgespielt werden", "WebM could not be played", "La vidéo WebM n’a pas pu être lue", "No se pudo reproducir el WebM", "Impossibile riprodurre il WebM");
        // Starts with "\n\n" so it can be appended to a playback message. The quoted extension
        // name is each language's own name for it.
        A("\n\nUnter Windows 10 wird ggf. die Store-Erweiterung „Webmedien-Erweiterungen“ (VP8/VP9) benötigt.",
          "\n\nOn Windows 10 the Store extension “Web Media Extensions” (VP8/VP9) may be required.",
          "\n\nSous Windows 10, l’extension du Store « Extensions de médias web » (VP8/VP9) peut être nécessaire.",
          "\n\nEn Windows 10 puede hacer falta la extensión de la Tienda «Extensiones de multimedia web» (VP8/VP9).",
          "\n\nSu Windows 10 potrebbe essere necessaria l’estensione dello Store «Estensioni multimediali Web» (VP8/VP9).");
        // Single sentence, translated in full; the number "two" is written as a word, not a
        // placeholder.
        A("Für eine Diashow werden mindestens zwei Bilder benötigt.", "A slideshow needs at least two images.", "Un diaporama nécessite au moins deux images.", "Una presentación necesita al menos dos imágenes.", "Per una presentazione servono almeno due immagini.");
        // Key names are localized inside the sentence: French "Échap ou Espace", Spanish "Esc o
        // Espacio", Italian "Esc o Spazio".
        A("Diashow gestartet – Esc oder Leertaste beendet sie", "Slideshow started – Esc or Space stops it", "Diaporama démarré – Échap ou Espace l’arrête", "Presentación iniciada: Esc o Espacio la detienen", "Presentazione avviata – Esc o Spazio la interrompono");

        // ---- Kontextmenü: Tastenkürzel am Menüpunktende ----
        A("Strg+O", "Ctrl+O", "Ctrl+O", "Ctrl+O", "Ctrl+O");
        // Shortcut labels map "Strg" to "Ctrl" in all four languages, with the letter unchanged.
        A("Strg+L", "Ctrl+L", "Ctrl+L", "Ctrl+L", "Ctrl+L");
        A("Strg+P", "Ctrl+P", "Ctrl+P", "Ctrl+P", "Ctrl+P");
        A("Strg+C", "Ctrl+C", "Ctrl+C", "Ctrl+C", "Ctrl+C");

        // ---- Fundarten beim Schwärzen ----
        A("Telefon", "Phone", "Téléphone", "Teléfono", "Telefono");
        // "Telefon", "Adresse" and "E-Mail" here repeat keys from the redaction dialog with
        // identical texts. These later calls are the ones kept.
        A("Adresse", "Address", "Adresse", "Dirección", "Indirizzo");
        A("E-Mail", "Email", "E-mail", "Correo electrónico", "E-mail");
        // Each kind of finding is a single word; "Begriff" is translated as a noun ("Term",
        // "Terme", "Término", "Termine").
        A("Begriff", "Term", "Terme", "Término", "Termine");
        A("Manuell", "Manual", "Manuel", "Manual", "Manuale");
        A("Web", "Web", "Web", "Web", "Web");
        // "Zeile" as a finding kind is a separate key from the templated line count "{0} Zeilen
        // erkannt ({1})."
        A("Zeile", "Line", "Ligne", "Línea", "Riga");

        // ---- Allgemeine Einstellungen: Sprache (Neustart-Hinweis) ----
        A("Sprache der Oberfläche", "Interface language", "Langue de l’interface", "Idioma de la interfaz", "Lingua dell’interfaccia");
        // "Automatisch (Systemsprache)" and "Automatisch (Windows-Sprachen)" in the OCR section
        // are distinct keys because their parentheses differ.
        A("Automatisch (Systemsprache)", "Automatic (system language)", "Automatique (langue du système)", "Automático (idioma del sistema)", "Automatico (lingua di sistema)");
        // The restart note is a complete sentence per language; the key must match exactly,
        // including the final period.
        A("Änderung der Oberflächensprache wirkt nach einem Neustart.",
          "The interface language change takes effect after a restart.",
          "Le changement de langue de l’interface prend effet après un redémarrage.",
          "El cambio de idioma de la interfaz surte efecto tras reiniciar.",
          "La modifica della lingua dell’interfaccia ha effetto dopo il riavvio.");

        // ---- Formatbeschreibungen ----
        A("{0} Bit/Kanal", "{0} bit/channel", "{0} bits/canal", "{0} bits/canal", "{0} bit/canale");
        // With {0} = 8, English gives "8 bit/channel", while French and Spanish use the plural "8
        // bits/canal".
        A("{0} Bit/Pixel", "{0} bit/pixel", "{0} bits/pixel", "{0} bits/píxel", "{0} bit/pixel");
        A("Graustufen", "Grayscale", "Niveaux de gris", "Escala de grises", "Scala di grigi");
        A("Graustufen+Alpha", "Grayscale+alpha", "Niveaux de gris+alpha", "Escala de grises+alfa", "Scala di grigi+alfa");
        A("Palette", "Palette", "Palette", "Paleta", "Tavolozza");
        A("Vektor", "Vector", "Vectoriel", "Vectorial", "Vettoriale");
        A("RGB (RAW entwickelt)", "RGB (RAW developed)", "RVB (RAW développé)", "RGB (RAW revelado)", "RGB (RAW sviluppato)");
        // French uses "{0} images" here, the same value as for "{0} Bilder", while the other
        // languages use a word for frames.
        A("{0} Einzelbilder", "{0} frames", "{0} images", "{0} fotogramas", "{0} fotogrammi");

        // ---- Druckdialog & Info-Dialog ----
        A("Bilder drucken", "Print pictures", "Imprimer des images", "Imprimir imágenes", "Stampa immagini");
        A("Drucker", "Printer", "Imprimante", "Impresora", "Stampante");
        A("Papierformat", "Paper size", "Format du papier", "Tamaño del papel", "Formato carta");
        A("Qualität", "Quality", "Qualité", "Calidad", "Qualità");
        A("Layout", "Layout", "Mise en page", "Diseño", "Layout");
        A("Foto", "Photo", "Photo", "Foto", "Foto");
        A("Anzahl der Abzüge", "Number of prints", "Nombre de tirages", "Número de copias", "Numero di stampe");
        A("Bild an Rahmen anpassen (Bild wird zugeschnitten)", "Fit picture to frame (picture is cropped)", "Ajuster l’image au cadre (l’image est rognée)", "Ajustar la imagen al marco (se recorta la imagen)", "Adatta l’immagine al riquadro (l’immagine viene ritagliata)");
        A("Druckeroptionen …", "Printer options …", "Options de l’imprimante …", "Opciones de la impresora …", "Opzioni stampante …");
        A("Ganzseitiges Foto", "Full-page photo", "Photo pleine page", "Foto a página completa", "Foto a pagina intera");
        // Print sizes are identical in all five languages, including the multiplication sign and
        // the spaces around it.
        A("20 × 25 cm", "20 × 25 cm", "20 × 25 cm", "20 × 25 cm", "20 × 25 cm");
        A("13 × 18 cm", "13 × 18 cm", "13 × 18 cm", "13 × 18 cm", "13 × 18 cm");
        A("10 × 15 cm", "10 × 15 cm", "10 × 15 cm", "10 × 15 cm", "10 × 15 cm");
        A("9 × 13 cm", "9 × 13 cm", "9 × 13 cm", "9 × 13 cm", "9 × 13 cm");
        A("Brieftasche (6 × 9 cm)", "Wallet (6 × 9 cm)", "Format portefeuille (6 × 9 cm)", "Cartera (6 × 9 cm)", "Portafoglio (6 × 9 cm)");
        // English switches to decimal points ("3.5 × 4.5 cm"), while French, Spanish and Italian
        // keep the decimal comma of the German key.
        A("Passbild (3,5 × 4,5 cm)", "Passport photo (3.5 × 4.5 cm)", "Photo d’identité (3,5 × 4,5 cm)", "Foto de carné (3,5 × 4,5 cm)", "Foto tessera (3,5 × 4,5 cm)");
        A("Kein Drucker gefunden.", "No printer found.", "Aucune imprimante trouvée.", "No se encontró ninguna impresora.", "Nessuna stampante trovata.");
        // Three placeholders in the same order in all languages. With 7, 2 and 4, English reads "7
        // print(s) on 2 page(s) – 4 per page". Spanish writes a colon where the others use a dash.
        A("{0} Abzug(e) auf {1} Seite(n) – {2} pro Seite", "{0} print(s) on {1} page(s) – {2} per page", "{0} tirage(s) sur {1} page(s) – {2} par page", "{0} copia(s) en {1} página(s): {2} por página", "{0} stampa/e su {1} pagina/e – {2} per pagina");
        A("Druckdialog im Stil der Windows-Fotoanzeige", "Print dialog in the style of Windows Photo Viewer", "Boîte d’impression façon Visionneuse de photos Windows", "Cuadro de impresión al estilo del Visor de fotos de Windows", "Finestra di stampa in stile Visualizzatore foto di Windows");
        A("E-Mail-Entwurf mit Anhang geöffnet", "Email draft with attachment opened", "Brouillon d’e-mail avec pièce jointe ouvert", "Borrador de correo con adjunto abierto", "Bozza e-mail con allegato aperta");
        // The fallback message mirrors the MAPI one above, with the same "Strg+V" to "Ctrl+V"
        // mapping in every translation.
        A("Anhang nicht automatisch möglich – Datei liegt in der Zwischenablage (in die neue Mail einfügen: Strg+V)",
          "Attaching automatically was not possible – the file is on the clipboard (paste into the new email: Ctrl+V)",
          "Pièce jointe automatique impossible – le fichier est dans le presse-papiers (coller dans le nouvel e-mail : Ctrl+V)",
          "No se pudo adjuntar automáticamente: el archivo está en el portapapeles (pégalo en el correo nuevo: Ctrl+V)",
          "Allegato automatico non possibile: il file è negli appunti (incollalo nella nuova e-mail: Ctrl+V)");
        // The second listing of "Über ElroTro", identical to the context-menu entry; this call
        // sets the stored array.
        A("Über ElroTro", "About ElroTro", "À propos de ElroTro", "Acerca de ElroTro", "Informazioni su ElroTro");
        A("Schneller, moderner Fotoviewer für Windows", "Fast, modern photo viewer for Windows", "Visionneuse de photos rapide et moderne pour Windows", "Visor de fotos rápido y moderno para Windows", "Visualizzatore di foto veloce e moderno per Windows");
        // The editor's name stays in every translation, and the sentence structure is adapted per
        // language.
        A("Nur Viewer – keine Bibliothek, keine Bildbearbeitung. Zum Bearbeiten übergibt ElroTro die Datei an Affinity.",
          "Viewer only – no library, no image editing. To edit, ElroTro hands the file over to Affinity.",
          "Visionneuse uniquement – ni bibliothèque ni retouche. Pour modifier, ElroTro transmet le fichier à Affinity.",
          "Solo visor: sin biblioteca ni edición de imágenes. Para editar, ElroTro entrega el archivo a Affinity.",
          "Solo visualizzatore: niente libreria né modifica immagini. Per modificare, ElroTro passa il file ad Affinity.");
        A("Unterstützte Formate", "Supported formats", "Formats pris en charge", "Formatos compatibles", "Formati supportati");
        A("Funktionen", "Features", "Fonctions", "Funciones", "Funzioni");
        A("Verwendete Komponenten", "Components used", "Composants utilisés", "Componentes utilizados", "Componenti utilizzati");
        // A trademark notice translated in full; the names in it stay verbatim.
        A("Alle Marken gehören ihren jeweiligen Inhabern. ElroTro ist ein unabhängiges Projekt und steht in keiner Verbindung zu Affinity oder Microsoft.",
          "All trademarks belong to their respective owners. ElroTro is an independent project and is not affiliated with Affinity or Microsoft.",
          "Toutes les marques appartiennent à leurs propriétaires respectifs. ElroTro est un projet indépendant, sans lien avec Affinity ni Microsoft.",
          "Todas las marcas pertenecen a sus respectivos propietarios. ElroTro es un proyecto independiente y no está vinculado a Affinity ni a Microsoft.",
          "Tutti i marchi appartengono ai rispettivi proprietari. ElroTro è un progetto indipendente e non è affiliato ad Affinity né a Microsoft.");
        A("Lizenzen", "Licenses", "Licences", "Licencias", "Licenze");
        A("Versionsinfo kopieren", "Copy version info", "Copier les infos de version", "Copiar información de versión", "Copia info versione");
        A("Schließen", "Close", "Fermer", "Cerrar", "Chiudi");
        // A template whose only localized part is the word before {0}; Spanish adds an accent
        // ("Versión").
        A("Version {0}", "Version {0}", "Version {0}", "Versión {0}", "Versione {0}");
        A("Vorschauleiste", "Filmstrip", "Bandeau de miniatures", "Tira de miniaturas", "Barra delle miniature");
        A("Zoom & Verschieben", "Zoom & pan", "Zoom et déplacement", "Zoom y desplazamiento", "Zoom e spostamento");
        // The second listing of "Diashow", identical to the one in the slideshow settings; this
        // call is the one kept.
        A("Diashow", "Slideshow", "Diaporama", "Presentación", "Presentazione");
        A("Drehen", "Rotate", "Rotation", "Girar", "Ruotare");
        A("Drucken", "Print", "Imprimer", "Imprimir", "Stampa");
        A("Scannen", "Scan", "Numériser", "Escanear", "Scansione");
        // The same German key appears in the OCR settings section with the Italian text
        // "Riconoscimento del testo (OCR)". This later call replaces that array, so the Italian
        // value stored is "Riconoscimento testo (OCR)", while English, French and Spanish are the
        // same in both rows.
        A("Texterkennung (OCR)", "Text recognition (OCR)", "Reconnaissance de texte (OCR)", "Reconocimiento de texto (OCR)", "Riconoscimento testo (OCR)");
        A("Schwärzen", "Redact", "Masquer", "Tachar", "Oscura");
        A("Metadaten entfernen", "Remove metadata", "Supprimer les métadonnées", "Quitar metadatos", "Rimuovi metadati");
        A("Upload (UNC, WebDAV, FTPS, SFTP)", "Upload (UNC, WebDAV, FTPS, SFTP)", "Téléversement (UNC, WebDAV, FTPS, SFTP)", "Subida (UNC, WebDAV, FTPS, SFTP)", "Caricamento (UNC, WebDAV, FTPS, SFTP)");
        // License identifiers such as Apache-2.0 stay verbatim; only the description before the
        // dash and the word for license are translated.
        A("Bildformate (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / ImageMagick-Lizenz", "Image formats (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / ImageMagick license", "Formats d’image (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / licence ImageMagick", "Formatos de imagen (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / licencia de ImageMagick", "Formati immagine (WebP, AVIF, HEIC, JXL, PSD, EPS …) – Apache-2.0 / licenza ImageMagick");
        A("RAW-Entwicklung – LGPL 2.1 / CDDL, als austauschbare DLL", "RAW development – LGPL 2.1 / CDDL, as a replaceable DLL", "Développement RAW – LGPL 2.1 / CDDL, DLL remplaçable", "Revelado RAW – LGPL 2.1 / CDDL, como DLL reemplazable", "Sviluppo RAW – LGPL 2.1 / CDDL, come DLL sostituibile");
        A("SVG-Darstellung – BSD-3-Clause", "SVG rendering – BSD-3-Clause", "Affichage SVG – BSD-3-Clause", "Representación SVG – BSD-3-Clause", "Visualizzazione SVG – BSD-3-Clause");
        A("FTP/FTPS-Übertragung – MIT", "FTP/FTPS transfer – MIT", "Transfert FTP/FTPS – MIT", "Transferencia FTP/FTPS – MIT", "Trasferimento FTP/FTPS – MIT");
        A("SFTP-Übertragung – MIT", "SFTP transfer – MIT", "Transfert SFTP – MIT", "Transferencia SFTP – MIT", "Trasferimento SFTP – MIT");
        A("Wiedergabe animierter AVIF-Dateien", "Playback of animated AVIF files", "Lecture des fichiers AVIF animés", "Reproducción de archivos AVIF animados", "Riproduzione di file AVIF animati");
        A("PDF, AI, PS und EPS in voller Auflösung – AGPL, separat installiert", "PDF, AI, PS and EPS at full resolution – AGPL, installed separately", "PDF, AI, PS et EPS en pleine résolution – AGPL, installé séparément", "PDF, AI, PS y EPS en resolución completa – AGPL, instalado por separado", "PDF, AI, PS ed EPS a piena risoluzione – AGPL, installato separatamente");
        // The folder name "licenses" stays in English inside the quotes in every language. It
        // names a folder, not a word to translate.
        A("Der Ordner „licenses“ wurde nicht gefunden.", "The “licenses” folder was not found.", "Le dossier « licenses » est introuvable.", "No se encontró la carpeta «licenses».", "La cartella «licenses» non è stata trovata.");
        A("Kopiert ✔", "Copied ✔", "Copié ✔", "Copiado ✔", "Copiato ✔");
        A("Nachbarbilder vorladen", "Preload neighboring images", "Précharger les images voisines", "Precargar imágenes vecinas", "Precarica le immagini vicine");
        // Here "je Seite" means on each side, unlike "pro Seite" in the print dialog, which means
        // per page. Each key carries its own sense, e.g. "on each side" versus "per page".
        A("Lädt je Seite die nächsten Bilder im Voraus (schnelleres Blättern, mehr Arbeitsspeicher).",
          "Loads the next images on each side in advance (faster browsing, more memory).",
          "Charge à l’avance les images suivantes de chaque côté (navigation plus rapide, plus de mémoire).",
          "Carga por adelantado las siguientes imágenes a cada lado (navegación más rápida, más memoria).",
          "Carica in anticipo le immagini successive su ciascun lato (scorrimento più rapido, più memoria).");
        // The preload choices are fixed keys for counts 1 to 3, not a template, so each count's
        // wording is looked up on its own.
        A("Aus", "Off", "Désactivé", "Desactivado", "Disattivato");
        A("1 Bild je Seite", "1 image per side", "1 image de chaque côté", "1 imagen a cada lado", "1 immagine per lato");
        A("2 Bilder je Seite", "2 images per side", "2 images de chaque côté", "2 imágenes a cada lado", "2 immagini per lato");
        A("3 Bilder je Seite", "3 images per side", "3 images de chaque côté", "3 imágenes a cada lado", "3 immagini per lato");
        // A suffix fragment that starts with a space and an opening parenthesis, like the earlier
        // one for the single format. The quoted menu-item name is localized per language.
        A(" (PDF, AI und PS benötigen Ghostscript – Menü → „Ghostscript installieren“)",
          " (PDF, AI and PS require Ghostscript – menu → “Install Ghostscript”)",
          " (PDF, AI et PS nécessitent Ghostscript – menu → « Installer Ghostscript »)",
          " (PDF, AI y PS requieren Ghostscript – menú → «Instalar Ghostscript»)",
          " (PDF, AI e PS richiedono Ghostscript – menu → «Installa Ghostscript»)");
        // A complete sentence per language; the "PDF:" prefix keeps its French space before the
        // colon.
        A("PDF: Es wird die erste Seite angezeigt.", "PDF: the first page is shown.", "PDF : la première page est affichée.", "PDF: se muestra la primera página.", "PDF: viene mostrata la prima pagina.");
        A("Animiertes HEIC/HEIF: Der verfügbare Decoder liefert nur das erste Bild.", "Animated HEIC/HEIF: the available decoder only delivers the first frame.", "HEIC/HEIF animé : le décodeur disponible ne fournit que la première image.", "HEIC/HEIF animado: el decodificador disponible solo entrega el primer fotograma.", "HEIC/HEIF animato: il decodificatore disponibile fornisce solo il primo fotogramma.");
        A("Animierte HEIC/HEIF-Dateien können nicht gedreht gespeichert werden.", "Animated HEIC/HEIF files cannot be saved rotated.", "Les fichiers HEIC/HEIF animés ne peuvent pas être enregistrés pivotés.", "Los archivos HEIC/HEIF animados no se pueden guardar girados.", "I file HEIC/HEIF animati non possono essere salvati ruotati.");

        // Build returns the fully populated dictionary, which the field initializer stores;
        // nothing else in this class writes to it afterwards.
        return d;
    }
}
