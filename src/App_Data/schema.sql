-- Schema of the site; can be loaded again on a database that has it.
CREATE TABLE IF NOT EXISTS users (
    login_id text PRIMARY KEY,
    password text NOT NULL,
    name text NOT NULL,
    mobile text NOT NULL,
    question text,
    answer text,
    dob date
);
ALTER TABLE users ADD COLUMN IF NOT EXISTS answer_tries int NOT NULL DEFAULT 0;
CREATE TABLE IF NOT EXISTS visits (visit_date text PRIMARY KEY, hits int NOT NULL);
CREATE TABLE IF NOT EXISTS audit_trail (id serial PRIMARY KEY, login_id text, ip text, ip2 text, created timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS session_ids (id serial PRIMARY KEY, actual_session_id text, new_session_id text, login_id text, created timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS app_log (id serial PRIMARY KEY, place text, message text, step text, created timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS payments (prn text PRIMARY KEY, login_id text NOT NULL, amount numeric NOT NULL, created timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS payment_response (
    id serial PRIMARY KEY, prn text, kind text, status text, amount numeric, atrn text, currency text, paymode text,
    bankcode text, bank_ref text, transaction_date text, cin text, status_description text, encdata text, ipserver text,
    created timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS user_details (
    id serial PRIMARY KEY, prn text, district_code text, taluka_code text, village_code text, survey_no text, doc_type text, mob text,
    pin text, pin1 text, pin2 text, pin3 text, pin4 text, pin5 text, pin6 text, pin7 text, pin8 text, created timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS signed_satbara (login_id text PRIMARY KEY, pdf text, updated timestamp DEFAULT now());
CREATE TABLE IF NOT EXISTS download_status (
    id serial PRIMARY KEY, district_code int, taluka_code int, village_code bigint, survey_no text, doc_type text,
    ip text, login_id text, status text, created timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS download_history (
    id serial PRIMARY KEY, district_code int, taluka_code int, village_code bigint, survey_no text, doc_type text,
    ip text, login_id text, created timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS deface (
    sno bigserial PRIMARY KEY, prn text, login_id text, district_code int, taluka_code int, village_code bigint, survey_no text,
    amount numeric NOT NULL DEFAULT 0, ip text, pdf text, created timestamp DEFAULT now()
);
CREATE TABLE IF NOT EXISTS pc_download_history (
    id serial PRIMARY KEY, region_code text, district_code text, office_code text, village_code text, ctsno text,
    ip text, login_id text, created timestamp DEFAULT now()
);

-- tahsil masters: location 'new' is served by the DSP service, else the tahsil's own schema holds its signed 7/12s
CREATE TABLE IF NOT EXISTS tahsil (
    district_code int, taluka_code int, district_name text, taluka_name text, schema_name text, location text,
    PRIMARY KEY (district_code, taluka_code)
);
CREATE TABLE IF NOT EXISTS village (district_code int, taluka_code int, village_code bigint PRIMARY KEY, village_name text);
INSERT INTO tahsil VALUES
    (27, 1, 'Pune', 'Haveli', 'tahsil_27_01', 'new'),
    (32, 4, 'Wardha', 'Hinganghat', 'tahsil_32_04', 'old'),
    (26, 7, 'Nagpur', 'Kamptee', 'tahsil_26_07', 'old')
ON CONFLICT DO NOTHING;
INSERT INTO village VALUES
    (27, 1, 272110001, 'Wagholi'), (27, 1, 272110002, 'Lohegaon'),
    (32, 4, 273280001, 'Phukta'), (32, 4, 273280002, 'Wadner'),
    (26, 7, 272650001, 'Kanhan'), (26, 7, 272650002, 'Koradi')
ON CONFLICT DO NOTHING;

DO $$
DECLARE s text;
BEGIN
    FOR s IN SELECT schema_name FROM tahsil LOOP
        EXECUTE format('CREATE SCHEMA IF NOT EXISTS %I', s);
        EXECUTE format('CREATE TABLE IF NOT EXISTS %I.satbara (verification_no text PRIMARY KEY, district_code int, village_code bigint,'
            ' pin text, pin1 text, pin2 text, pin3 text, pin4 text, pin5 text, pin6 text, pin7 text, pin8 text,'
            ' sign_date date, pdf text NOT NULL)', s);
    END LOOP;
END $$;

-- the signed 7/12s that the tahsils of location 'old' keep: a one-page PDF, base64 as the satbara tables hold it
CREATE OR REPLACE FUNCTION satbara_pdf(lines text[]) RETURNS text LANGUAGE plpgsql AS $$
DECLARE
    content text := 'BT /F1 12 Tf 72 770 Td 18 TL (' || array_to_string(lines, ') Tj T* (') || ') Tj ET';
    objects text[] := ARRAY['<< /Type /Catalog /Pages 2 0 R >>', '<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
        '<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>',
        format(E'<< /Length %s >>\nstream\n%s\nendstream', length(content), content),
        '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>'];
    pdf text := E'%PDF-1.4\n';
    xref text := E'xref\n0 6\n0000000000 65535 f \n';
BEGIN
    FOR i IN 1..5 LOOP
        xref := xref || lpad(length(pdf)::text, 10, '0') || E' 00000 n \n';
        pdf := pdf || format(E'%s 0 obj\n%s\nendobj\n', i, objects[i]);
    END LOOP;
    pdf := pdf || xref || format(E'trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n%s\n%%%%EOF\n', length(pdf));
    RETURN translate(encode(convert_to(pdf, 'LATIN1'), 'base64'), E'\n', '');
END $$;
INSERT INTO tahsil_32_04.satbara VALUES ('3204100000000012', 32, 273280001, '12', '', '', '', '', '', '', '', '', '2026-11-02',
    satbara_pdf(ARRAY['Village Form 7/12', 'Village: Phukta, Hinganghat, Wardha', 'Survey number: 12', 'Verification number: 3204100000000012']))
ON CONFLICT DO NOTHING;
INSERT INTO tahsil_26_07.satbara VALUES ('2607100000000031', 26, 272650001, '31', '', '', '', '', '', '', '', '', '2026-10-20',
    satbara_pdf(ARRAY['Village Form 7/12', 'Village: Kanhan, Kamptee, Nagpur', 'Survey number: 31', 'Verification number: 2607100000000031']))
ON CONFLICT DO NOTHING;

-- what each paid PRN holds and what its downloads used of it
CREATE OR REPLACE VIEW prn_balance AS
SELECT p.prn, p.login_id, p.amount AS prn_amount,
       COALESCE((SELECT sum(d.amount) FROM deface d WHERE d.prn = p.prn), 0) AS utilised
FROM payments p
WHERE EXISTS (SELECT 1 FROM payment_response r WHERE r.prn = p.prn AND r.status = 'SUCCESS');

-- the 7/12 each user asked for last (LiveSatBara), with its tahsil
CREATE OR REPLACE VIEW user_selection AS
SELECT DISTINCT ON (u.login_id) u.login_id, d.*, t.location, t.schema_name
FROM user_details d
JOIN users u ON u.mobile = d.mob
LEFT JOIN tahsil t ON t.district_code::text = d.district_code AND t.taluka_code::text = d.taluka_code
ORDER BY u.login_id, d.id DESC;
